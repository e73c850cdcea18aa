/*
 * A game on one court, with its players split in order into two sides.
 */
namespace PrireTix.Models;

public class Game
{
    // Four players: 0-1 against 2-3; two players: singles, 0 against 1
    public Game(int courtNumber, List<SessionPlayer> players)
    {
        CourtNumber = courtNumber;
        // Integer division sends any odd player to Side2: five players give two against three.
        Side1 = new GameSide { Players = players.Take(players.Count / 2).ToList() };
        Side2 = new GameSide { Players = players.Skip(players.Count / 2).ToList() };
    }

    public int CourtNumber { get; }
    public GameSide Side1 { get; }
    public GameSide Side2 { get; }
    /// <summary>
    /// Side1 players come first, then Side2.
    /// </summary>
    public IEnumerable<SessionPlayer> AllPlayers => Side1.Players.Concat(Side2.Players);
}

public class GameSide
{
    public List<SessionPlayer> Players { get; set; } = [];
}
