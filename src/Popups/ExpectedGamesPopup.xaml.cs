/*
 * Shows a player's name in a popup with an editable expected-games count, returning that count in
 * a result when saved and closing with no result when cancelled.
 */
using CommunityToolkit.Maui.Views;

namespace PrireTix.Popups;

public class ExpectedGamesResult
{
    public int? ExpectedGames { get; set; }
}

public partial class ExpectedGamesPopup : Popup<ExpectedGamesResult>
{
    private int? _expectedGames;

    public int? ExpectedGames 
    { 
        get => _expectedGames; 
        set 
        { 
            if (_expectedGames != value) 
            { 
                _expectedGames = value; 
                OnPropertyChanged(nameof(ExpectedGames)); 
            } 
        } 
    }

    public ExpectedGamesPopup(string playerName, int? expectedGames)
    {
        // Set through the field rather than the property, so no change notification fires before
        // the view is built.
        _expectedGames = expectedGames;
        InitializeComponent();
        PlayerNameLabel.Text = playerName;
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await CloseAsync(new ExpectedGamesResult
        {
            ExpectedGames = _expectedGames
        });
    }
}
