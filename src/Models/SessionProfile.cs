/*
 * A saved session template: its name, chosen roster ids, settings, and the expected games last
 * confirmed at attendance with the time they were confirmed.
 */
using System.Text.Json.Serialization;

namespace PrireTix.Models;

public class SessionProfile
{
    public string TemplateName { get; set; } = string.Empty;
    public List<Guid> SelectedPlayerIds { get; set; } = [];
    public SessionSettings Settings { get; set; } = new();
    /// <summary>
    /// Keyed by player id; a null value means no expected games were entered for that player.
    /// </summary>
    public Dictionary<Guid, int?>? LastAttendanceExpectedGames { get; set; }
    public DateTime? LastAttendanceUpdated { get; set; }

    // The short line shown beside the profile's name
    [JsonIgnore]
    public string AttendanceSummary =>
        $"{SelectedPlayerIds.Count} players, {Settings.CourtCount} courts, {Settings.Format}";
}
