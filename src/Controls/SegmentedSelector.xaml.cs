/*
 * Shows a horizontal row of tappable labels, one per item in Items, and highlights the item equal
 * to SelectedItem with the primary colour and an underline. A change to either property rebuilds
 * every column of the ButtonContainer grid. A tap writes its item back to SelectedItem, which
 * triggers the next rebuild.
 */
using System.Collections;

namespace PrireTix.Controls;

public partial class SegmentedSelector : ContentView
{
    public static readonly BindableProperty ItemsProperty =
        BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SegmentedSelector),
            propertyChanged: RefreshButtons);

    /// <summary>
    /// Two-way by default, so a tap also updates the bound source.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SegmentedSelector),
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: RefreshButtons);

    public SegmentedSelector()
    {
        InitializeComponent();
    }

    public IEnumerable? Items
    {
        get => (IEnumerable?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    static void RefreshButtons(BindableObject bindable, object? oldValue, object? newValue)
    {
        ((SegmentedSelector)bindable).BuildButtons();
    }

    void BuildButtons()
    {
        // Columns are cleared along with the children, so a shorter list leaves no empty trailing
        // columns.
        ButtonContainer.Children.Clear();
        ButtonContainer.ColumnDefinitions.Clear();

        if (Items == null) return;
        // A null or empty collection leaves the selector blank, because the clearing above has
        // already run.
        var items = Items.Cast<object>().ToList();
        if (items.Count == 0) return;

        // Throws if the PrimaryColour resource is missing or is not a Color.
        var primaryColor = (Color)Application.Current!.Resources["PrimaryColour"];
        var inactiveColor = Application.Current.RequestedTheme == AppTheme.Dark
            ? Colors.LightGray
            : Colors.DimGray;

        for (var i = 0; i < items.Count; i++)
        {
            ButtonContainer.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

            var item = items[i];
            // With duplicate items, every equal entry is highlighted.
            var isSelected = Equals(item, SelectedItem);

            var stack = new VerticalStackLayout
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.Center
            };

            stack.Add(new Label
            {
                Text = item.ToString(),
                FontSize = 16,
                FontAttributes = FontAttributes.None,
                TextColor = isSelected ? primaryColor : inactiveColor,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            // The underline is always added and only hidden, so every column keeps the same
            // height.
            stack.Add(new BoxView
            {
                HeightRequest = 2,
                WidthRequest = 28,
                HorizontalOptions = LayoutOptions.Center,
                Color = primaryColor,
                IsVisible = isSelected
            });

            var tap = new TapGestureRecognizer();
            // Each lambda captures its own item, so the tap selects that item rather than the last
            // one in the loop.
            tap.Tapped += (_, _) => SelectedItem = item;
            stack.GestureRecognizers.Add(tap);

            Grid.SetColumn(stack, i);
            ButtonContainer.Add(stack);
        }
    }
}
