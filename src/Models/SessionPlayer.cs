/*
 * Tracks one attendee through a running session: status, games played, sit-outs, wait and court
 * streaks, and partner and opponent history keyed by player id. The counters are plain settable
 * properties. The two history dictionaries change only through RecordPartner and RecordOpponent,
 * and ResetSessionHistory clears them along with the counters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrireTix.Models.Enums;

namespace PrireTix.Models;

public partial class SessionPlayer(Player player) : ObservableObject
{
    // Round in which each player id was last this player's partner; games against each player id
    private readonly Dictionary<Guid, int> _lastPartnerRound = [];
    private readonly Dictionary<Guid, int> _opponentCounts = [];

    public Player Player { get; } = player;

    [ObservableProperty]
    private Status _status;

    public int? ExpectedGames { get; set; }
    public int GamesPlayed { get; set; }
    public int TotalSitOuts { get; set; }
    public int ConsecutiveWaitRounds { get; set; }
    public int LastCourtNumber { get; set; }
    public int ConsecutiveCourtCount { get; set; }

    /// <summary>
    /// An id never recorded gives 0, the int default.
    /// </summary>
    public int GetLastPartnerRound(Guid playerId) => _lastPartnerRound.GetValueOrDefault(playerId);

    public int GetOpponentCount(Guid playerId) => _opponentCounts.GetValueOrDefault(playerId);

    public void RecordPartner(Guid playerId, int round) => _lastPartnerRound[playerId] = round;

    /// <summary>
    /// Counting starts from 0, so a second game against the same id stores 2.
    /// </summary>
    public void RecordOpponent(Guid playerId) => _opponentCounts[playerId] = GetOpponentCount(playerId) + 1;

    /// <summary>
    /// Leaves Status, ExpectedGames and the wrapped Player as they are.
    /// </summary>
    public void ResetSessionHistory()
    {
        _lastPartnerRound.Clear();
        _opponentCounts.Clear();
        GamesPlayed = 0;
        TotalSitOuts = 0;
        ConsecutiveWaitRounds = 0;
        LastCourtNumber = 0;
        ConsecutiveCourtCount = 0;
    }
}
