/*
 * Converts session settings into picker-friendly values, and writes them back. Assigning
 * CurrentSettings copies its fields into the selected properties, which the UI can then edit.
 * GetUpdatedSettings maps the current selections back onto a settings object.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PrireTix.Models;
using PrireTix.Models.Enums;

namespace PrireTix.ViewModels;

public partial class SettingsControlViewModel : ObservableObject
{
    [ObservableProperty]
    private SessionSettings? _currentSettings;

    [ObservableProperty]
    private int _selectedCourtCount;

    [ObservableProperty]
    private string _selectedFormat = string.Empty;

    [ObservableProperty]
    private string _selectedSkillsMode = string.Empty;

    [ObservableProperty]
    private bool _preferMixedGames;

    [ObservableProperty]
    private int _selectedGameDurationMinutes;

    public ObservableCollection<string> FormatOptions { get; } =
    [
        "Singles",
        "Doubles"
    ];

    public ObservableCollection<string> SkillOptions { get; } =
    [
        "Competitive",
        "Balanced"
    ];

    public SettingsControlViewModel()
    {
    }

    public SessionSettings GetUpdatedSettings()
    {
        // Writes into the CurrentSettings instance itself, so the caller's object changes. A new
        // settings object is used only when none is set.
        var settings = CurrentSettings ?? new SessionSettings();

        settings.CourtCount = SelectedCourtCount;
        // Any value other than "Singles", including the empty default, maps to Doubles.
        settings.Format = SelectedFormat == "Singles"
            ? SessionFormat.Singles
            : SessionFormat.Doubles;
        // Only the exact string "Balanced" turns skill balancing on, so "Competitive" or an empty
        // string turns it off.
        settings.BalanceSkills = SelectedSkillsMode == "Balanced";
        settings.PreferMixedGames = PreferMixedGames;
        settings.GameDurationMinutes = SelectedGameDurationMinutes;

        return settings;
    }

    partial void OnCurrentSettingsChanged(SessionSettings? value)
    {
        // A null value leaves the current selections as they are.
        if (value == null)
        {
            return;
        }

        SelectedCourtCount = value.CourtCount;
        SelectedFormat = value.Format == SessionFormat.Singles
            ? "Singles"
            : "Doubles";
        SelectedSkillsMode = value.BalanceSkills ? "Balanced" : "Competitive";
        PreferMixedGames = value.PreferMixedGames;
        SelectedGameDurationMinutes = value.GameDurationMinutes;
    }
}
