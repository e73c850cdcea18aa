/*
 * Holds the editable session settings, defaulting to 4 courts, skill balancing and mixed games on,
 * 15-minute games and the format enum's default value. Each setter stores the value and then
 * raises PropertyChanged, even when the value is unchanged.
 */
using PrireTix.Models.Enums;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrireTix.Services;

public class SettingsService : ISettingsService, INotifyPropertyChanged
{
    private int _courtCount = 4;
    private SessionFormat _format;
    private bool _balanceSkills = true;
    private bool _preferMixedGames = true;
    private int _gameDurationMinutes = 15;

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills propertyName with the calling setter's name, so each setter notifies
    /// under its own property.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public int CourtCount
    {
        get => _courtCount;
        set
        {
            _courtCount = value;
            OnPropertyChanged();
        }
    }

    public SessionFormat Format
    {
        get => _format;
        set
        {
            _format = value;
            OnPropertyChanged();
        }
    }

    public bool BalanceSkills
    {
        get => _balanceSkills;
        set
        {
            _balanceSkills = value;
            OnPropertyChanged();
        }
    }

    public bool PreferMixedGames
    {
        get => _preferMixedGames;
        set
        {
            _preferMixedGames = value;
            OnPropertyChanged();
        }
    }

    public int GameDurationMinutes
    {
        get => _gameDurationMinutes;
        set
        {
            _gameDurationMinutes = value;
            OnPropertyChanged();
        }
    }
}
