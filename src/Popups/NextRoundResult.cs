/*
 * Returns the ids of players to remove after a round, and pairs each session player with a flag
 * marking them as leaving.
 */
using CommunityToolkit.Maui.Views;
using PrireTix.Models;

namespace PrireTix.Popups;

public class NextRoundResult
{
    public List<Guid> PlayerIdsToRemove { get; set; } = new();
}

public class NextRoundPlayer
{
    public NextRoundPlayer(SessionPlayer sessionPlayer)
    {
        SessionPlayer = sessionPlayer;
    }

    public SessionPlayer SessionPlayer { get; }
    public bool IsLeaving { get; set; }
}
