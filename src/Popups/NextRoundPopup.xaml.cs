/*
 * Shows a modal list of session players ready to leave, each wrapped so the user can mark who is
 * leaving. Generate returns the marked players' IDs, while Cancel closes without a result.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Views;
using PrireTix.Models;

namespace PrireTix.Popups;

public partial class NextRoundPopup : Popup<NextRoundResult>
{
    public bool HasPlayersReadyToLeave => PlayersReadyToLeave.Count > 0;

    public ObservableCollection<NextRoundPlayer> PlayersReadyToLeave { get; } = [];

    public NextRoundPopup(IEnumerable<SessionPlayer> playersReadyToLeave)
    {
        InitializeComponent();

        // Only the Cancel or Generate buttons can close the popup.
        CanBeDismissedByTappingOutsideOfPopup = false;

        foreach (var player in playersReadyToLeave)
        {
            PlayersReadyToLeave.Add(new NextRoundPlayer(player));
        }

        // Binding to itself lets the layout reach the player list and flag.
        BindingContext = this;
    }

    private async void OnCancelClicked(object? sender, EventArgs e)
    {
        await CloseAsync();
    }

    private async void OnGenerateClicked(object? sender, EventArgs e)
    {
        // Three listed players with two marked as leaving give two IDs.
        var result = new NextRoundResult
        {
            PlayerIdsToRemove = [.. PlayersReadyToLeave
                .Where(p => p.IsLeaving)
                .Select(p => p.SessionPlayer.Player.Id)]
        };

        await CloseAsync(result);
    }
}
