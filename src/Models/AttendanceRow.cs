/*
 * Two attendance entries shown side by side in one row; either may be null.
 */
namespace PrireTix.Models;

public class AttendanceRow
{
    public AttendancePlayer? LeftPlayer { get; set; }
    public AttendancePlayer? RightPlayer { get; set; }
}
