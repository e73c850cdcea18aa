/*
 * Edits an optional game count with decrease and increase taps, where null is shown as "Any". The
 * two-way bindable property holds all of the state. Its change callback redraws the label, so each
 * tap handler only assigns ExpectedGames.
 */
namespace PrireTix.Controls;

public partial class ExpectedGamesPicker : ContentView
{
    private const int  MaxExpectedGames = 4;

    public static readonly BindableProperty ExpectedGamesProperty = BindableProperty.Create(
        nameof(ExpectedGames),
        typeof(int?),
        typeof(ExpectedGamesPicker),
        null,
        BindingMode.TwoWay,
        propertyChanged: OnExpectedGamesChanged);

    public int? ExpectedGames
    {
        get => (int?)GetValue(ExpectedGamesProperty);
        set => SetValue(ExpectedGamesProperty, value);
    }

    public ExpectedGamesPicker()
    {
        InitializeComponent();
        // The default null raises no change callback, so the label is set to "Any" explicitly
        // here.
        UpdateDisplay();
    }

    private static void OnExpectedGamesChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var picker = (ExpectedGamesPicker)bindable;
        picker.UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        ExpectedGamesLabel.Text = ExpectedGames?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "Any";
    }

    private void OnDecreaseTapped(object sender, EventArgs e)
    {
        // Steps down 3→2→1, after which 1 becomes null; tapping at null does nothing.
        if (ExpectedGames.HasValue && ExpectedGames.Value > 1)
        {
            ExpectedGames = ExpectedGames.Value - 1;
        }
        else if (ExpectedGames == 1)
        {
            ExpectedGames = null;
        }
    }

    private void OnIncreaseTapped(object sender, EventArgs e)
    {
        // Null steps up to 1, and values stop at MaxExpectedGames, so tapping at 4 does nothing.
        if (!ExpectedGames.HasValue)
        {
            ExpectedGames = 1;
        }
        else if (ExpectedGames.Value < MaxExpectedGames)
        {
            ExpectedGames = ExpectedGames.Value + 1;
        }
    }
}
