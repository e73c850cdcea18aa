/*
 * Every round drawn so far, in order; the Games page shows the last one.
 */
namespace PrireTix.Models;

public class GameSession
{
    public List<GameRound> Rounds { get; } = [];
}
