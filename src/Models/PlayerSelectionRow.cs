/*
 * Two roster players shown side by side; either may be null.
 */
namespace PrireTix.Models;

public class PlayerSelectionRow
{
    public Player? LeftPlayer { get; set; }
    public Player? RightPlayer { get; set; }
}
