/*
 * Per-session drawing options, with defaults of four courts, doubles, skill balancing and mixed
 * games on, and fifteen-minute games.
 */
using PrireTix.Models.Enums;

namespace PrireTix.Models;

public class SessionSettings
{
    public int CourtCount { get; set; } = 4;
    public SessionFormat Format { get; set; } = SessionFormat.Doubles;
    public bool BalanceSkills { get; set; } = true;
    public bool PreferMixedGames { get; set; } = true;
    public int GameDurationMinutes { get; set; } = 15;
}
