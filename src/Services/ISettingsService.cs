/*
 * Declares session settings with change notification through INotifyPropertyChanged: court count,
 * singles or doubles format, skill balancing, mixed-game preference and game length.
 */
using System.ComponentModel;
using PrireTix.Models.Enums;
namespace PrireTix.Services;

public interface ISettingsService : INotifyPropertyChanged
{
    int CourtCount { get; set; }
    SessionFormat Format { get; set; } 
    bool BalanceSkills { get; set; }
    bool PreferMixedGames { get; set; }
    int GameDurationMinutes { get; set; }

}
