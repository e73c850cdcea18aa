using CommunityToolkit.Mvvm.ComponentModel;

namespace PrireTix.Models;

// One court on the Games page: its number and the game on it this round (null when empty)
public partial class CourtItem : ObservableObject
{
    /// <summary>
    /// Both fields raise change notifications, so a court's view updates when a new game is
    /// assigned.
    /// </summary>
    [ObservableProperty]
    private int _courtNumber;

    [ObservableProperty]
    private Game? _game;
}
