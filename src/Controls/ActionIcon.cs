/*
 * Wraps one label, drawn in the MaterialSymbols font, in a ContentView so that the glyph held in
 * Icon can be tapped. A tap gesture on the label first raises Tapped and then runs Command, if one
 * is set and allows execution. The label is built once, and the Icon property-changed callback
 * writes straight into its Text.
 */
using System.Windows.Input;

namespace PrireTix.Controls;

// A tappable Material Symbols glyph: raises Tapped and runs Command
public class ActionIcon : ContentView
{
    public static readonly BindableProperty IconProperty = BindableProperty.Create(
        nameof(Icon), typeof(string), typeof(ActionIcon), string.Empty,
        propertyChanged: (bindable, oldValue, newValue) => ((ActionIcon)bindable)._label.Text = (string)newValue);

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command), typeof(ICommand), typeof(ActionIcon));

    private readonly Label _label = new()
    {
        FontFamily = "MaterialSymbols",
        FontSize = 28,
        VerticalOptions = LayoutOptions.Center
    };

    public event EventHandler<TappedEventArgs>? Tapped;

    public ActionIcon()
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += OnTapped;
        _label.GestureRecognizers.Add(tap);
        Content = _label;
    }

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        Tapped?.Invoke(this, e);

        // CanExecute is asked again on every tap, always with a null parameter. A command that
        // reports false is skipped silently, after Tapped has already fired.
        if (Command?.CanExecute(null) == true)
            Command.Execute(null);
    }
}
