/*
 * Lays out a court whose sizes follow ContentScale: each derived size is a fixed base value
 * multiplied by the scale. The scale's change callback raises PropertyChanged for every derived
 * property, so anything bound to them refreshes. ShowSkillLevel is a plain bindable flag with no
 * callback.
 */
using Microsoft.Maui.Controls.Shapes;

namespace PrireTix.Controls;

public partial class CourtView : ContentView
{
    public static readonly BindableProperty ContentScaleProperty = BindableProperty.Create(
        nameof(ContentScale), typeof(double), typeof(CourtView), 1.0, propertyChanged: OnContentScaleChanged);

    public static readonly BindableProperty ShowSkillLevelProperty = BindableProperty.Create(
        nameof(ShowSkillLevel), typeof(bool), typeof(CourtView), true);

    public CourtView()
    {
        InitializeComponent();
    }

    public double ContentScale
    {
        get => (double)GetValue(ContentScaleProperty);
        set => SetValue(ContentScaleProperty, value);
    }

    public bool ShowSkillLevel
    {
        get => (bool)GetValue(ShowSkillLevelProperty);
        set => SetValue(ShowSkillLevelProperty, value);
    }

    /// <summary>
    /// Example: at ContentScale 1.5, the title font is 19.5, the border padding is 9, the net width
    /// is 4.5 and the player spacing is 15.
    /// </summary>
    public double CourtTitleFontSize => 13 * ContentScale;
    public Thickness BorderPadding => new(6 * ContentScale);
    public double NetWidth => 3 * ContentScale;
    public double NetCornerRadius => 2 * ContentScale;
    public double PlayerSpacing => 10 * ContentScale;
    public Thickness PlayerPadding => new(0, 5 * ContentScale);

    /// <summary>
    /// These computed properties have no backing store, so without these notifications their
    /// bindings would keep the old sizes. Any new derived size must also be announced here.
    /// </summary>
    private static void OnContentScaleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = (CourtView)bindable;
        view.OnPropertyChanged(nameof(CourtTitleFontSize));
        view.OnPropertyChanged(nameof(BorderPadding));
        view.OnPropertyChanged(nameof(NetWidth));
        view.OnPropertyChanged(nameof(NetCornerRadius));
        view.OnPropertyChanged(nameof(PlayerSpacing));
        view.OnPropertyChanged(nameof(PlayerPadding));
    }
}
