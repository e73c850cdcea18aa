/*
 * One drawn round: its games plus the players sitting it out.
 */
namespace PrireTix.Models;

public class GameRound
{
    public int RoundNumber { get; set; }
    public List<Game> Games { get; } = [];
    public List<SessionPlayer> RestingPlayers { get; set; } = [];
}
