/*
 * Wraps a roster player for the attendance check, present by default; toggling IsPresent refreshes
 * the check-mark glyph and raises AttendanceChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrireTix.Models;

public partial class AttendancePlayer(Player player) : ObservableObject
{
    public event EventHandler? AttendanceChanged;

    public Player Player { get; } = player;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusIcon))]
    private bool _isPresent = true;

    public int? ExpectedGames { get; set; }

    // Material Symbols "check" when present
    public string StatusIcon => IsPresent ? "\ue5ca" : string.Empty;

    /// <summary>
    /// Runs only when IsPresent really changes, so setting the same value again raises nothing.
    /// </summary>
    partial void OnIsPresentChanged(bool value) => AttendanceChanged?.Invoke(this, EventArgs.Empty);
}
