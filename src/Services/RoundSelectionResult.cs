/*
 * Pairs candidate games, each a player list, with a score starting at int.MinValue.
 */
using PrireTix.Models;

namespace PrireTix.Services;

internal sealed class RoundSelectionResult
{
    public List<List<SessionPlayer>> Games { get; set; } = [];
    public int Score { get; set; } = int.MinValue;
}
