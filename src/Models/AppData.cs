/*
 * Top-level data: a version number defaulting to 2, the master roster and saved sessions.
 */
namespace PrireTix.Models;

public class AppData
{
    public int Version { get; set; } = 2;
    public List<Player> MasterRoster { get; set; } = [];
    public List<SessionProfile> SavedSessions { get; set; } = [];
}
