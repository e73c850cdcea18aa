/*
 * Backs a page listing saved session profiles and the modal editor used to create or change one.
 * The profile list comes from the player service's SavedSessions after its data is loaded, both at
 * construction and whenever an AppDataChangedMessage arrives. The same instance is the editor's
 * binding context: SelectProfile or AddSession fill the shared editor state (name, settings, the
 * two gendered player lists, _selectedProfile and _isNewProfile) before pushing the modal, and
 * SaveAsync or Cancel clear that state and pop it. PrepareAttendance runs an attendance popup for
 * a profile and records its outcome, and GetMenuItems offers deleting every session.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.Services;
using PrireTix.Views;
using Microsoft.Maui.Controls;
using System.Text.Json;

namespace PrireTix.ViewModels;

public partial class SessionProfilesPageViewModel : ObservableObject, IRecipient<AppDataChangedMessage>, IMoreMenuProvider
{
    private readonly ISettingsService _settings;
    private readonly IPlayerService _playerService;
    private readonly IConfigurationService _configurationService;

    /// <summary>
    /// Profile being edited; null while creating a new one or after ClearContext, which lets
    /// IsDuplicateName compare against every profile in that case.
    /// </summary>
    private SessionProfile _selectedProfile;
    /// <summary>
    /// Chooses whether SaveAsync builds and appends a new profile or updates _selectedProfile in
    /// place; AddSession sets it true and SelectProfile sets it false.
    /// </summary>
    private bool _isNewProfile;

    private ObservableCollection<SessionProfile> _availableProfiles = [];

    /// <summary>
    /// Holds whatever collection SavedSessions returns, so the Add and Remove calls below act on
    /// that collection before SaveChangesAsync persists it.
    /// </summary>
    public ObservableCollection<SessionProfile> AvailableProfiles
    {
        get => _availableProfiles;
        private set => SetProperty(ref _availableProfiles, value);
    }

    /// <summary>
    /// Editor working lists; anything not Gender.Male lands in FemalePlayers, and SaveAsync joins
    /// both back into one id list.
    /// </summary>
    public ObservableCollection<EditablePlayerViewModel> MalePlayers { get; } = [];
    public ObservableCollection<EditablePlayerViewModel> FemalePlayers { get; } = [];

    /// <summary>
    /// Each change re-evaluates SaveCommand, whose CanExecute runs IsProfileNameValid and so also
    /// refreshes ErrorMessage.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string profileName = string.Empty;

    [ObservableProperty] 
    private string errorMessage = string.Empty;


    /// <summary>
    /// CurrentSettings gets the profile's Settings on select, a new SessionSettings on add and null
    /// on clear, while SaveAsync stores GetUpdatedSettings.
    /// </summary>
    [ObservableProperty]
    private SettingsControlViewModel settingsVm;

    public SessionProfilesPageViewModel(ISettingsService settingsService, IPlayerService playerService, IConfigurationService configurationService)
    {
        _settings = settingsService;
        _playerService = playerService;
        _configurationService = configurationService;

        // --- Child ViewModels ---
        SettingsVm = new SettingsControlViewModel();

        // Subscribes to AppDataChangedMessage through the weak-reference messenger, which does not
        // keep this instance alive.
        WeakReferenceMessenger.Default.Register(this);
        // A constructor cannot await, so loading runs in the background and AvailableProfiles
        // fills once it finishes.
        _ = InitializeAsync();
    }

    /// <summary>
    /// The returned task is not awaited, so the list is replaced asynchronously after the message.
    /// </summary>
    public void Receive(AppDataChangedMessage message) => InitializeAsync();

    private async Task InitializeAsync()
    {
        // Loading must finish before SavedSessions is read.
        await _playerService.EnsureDataLoadedAsync();
        AvailableProfiles = _playerService.SavedSessions;
    }

    //Session Profile Editor
    [RelayCommand]
    private async Task DeleteProfileAsync(SessionProfile profile)
    {
        if (profile == null) return;

        AvailableProfiles.Remove(profile);
        await _playerService.SaveChangesAsync();
    }

    [RelayCommand]
    private async Task PrepareAttendance(SessionProfile profile)
    {
        if (profile == null) return;

        // The roster must be loaded before player ids are looked up in it.
        await _playerService.EnsureDataLoadedAsync();

        List<Player> profilePlayers = new();
        // Resolves ids in the profile's order; ids with no roster match are skipped, so the popup
        // lists only known players.
        foreach (var playerId in profile.SelectedPlayerIds)
        {
            var player = _playerService.MasterRoster.FirstOrDefault(p => p.Id == playerId);
            if (player != null)
            {
                profilePlayers.Add(player);
            }
        }

        // Show dialog
        AttendancePopup popup = new AttendancePopup(
            sessionName: profile.TemplateName,
            players: profilePlayers, 
            lastAttendanceExpectedGames: profile.LastAttendanceExpectedGames,
            preparedTime: profile.LastAttendanceUpdated,
            mode: AttendancePopup.AttendanceMode.Preparation,
            playerService: _playerService)
        {
            OwnerPage = Shell.Current.CurrentPage
        };

        // Extract result
        var result = await Shell.Current.CurrentPage.ShowPopupAsync<bool>(popup);

        // Process results
        if (result == null || !result.Result)
            return;

        // Cascade new players
        foreach (var newPlayerResult in popup.NewPlayers)
        {
            // MasterRoster mode only adds to the roster; SessionProfile mode also adds the id to
            // this profile, guarded by Contains against duplicates. Any other SaveMode is ignored.
            if (newPlayerResult.SaveMode == PlayerSaveMode.MasterRoster)
            {
                _playerService.MasterRoster.Add(newPlayerResult.Player); 
            }
            else if (newPlayerResult.SaveMode == PlayerSaveMode.SessionProfile)
            {
                _playerService.MasterRoster.Add(newPlayerResult.Player);
                if (!profile.SelectedPlayerIds.Contains(newPlayerResult.Player.Id))
                    profile.SelectedPlayerIds.Add(newPlayerResult.Player.Id);
            }
        }


        // Store the expected games of present players
        profile.LastAttendanceExpectedGames = popup.Players
            .Where(p => p.IsPresent)
            .ToDictionary(
                p => p.Player.Id, 
                p => p.ExpectedGames
            );

        // The map built above replaces the old one wholesale, so absent players drop out; the
        // timestamp is local time.
        profile.LastAttendanceUpdated = DateTime.Now;

        // One save covers roster additions, profile ids and attendance data; a dismissed or false
        // popup result returns earlier and saves none of them.
        await _playerService.SaveChangesAsync();
    }

    [RelayCommand]
    private async Task SelectProfile(SessionProfile clickedProfile)
    {
        if (clickedProfile == null) return;

        _selectedProfile = clickedProfile;

        // Reset transient UI states
        ProfileName = _selectedProfile.TemplateName;
        ErrorMessage = string.Empty;
        // The editor gets the profile's own Settings object; SaveAsync later replaces it with
        // GetUpdatedSettings.
        SettingsVm.CurrentSettings = _selectedProfile.Settings;

        MalePlayers.Clear();
        FemalePlayers.Clear();

        // Grab only players active in this session
        var roster = _selectedProfile.SelectedPlayerIds
            .Select(id => _playerService.MasterRoster.FirstOrDefault(p => p.Id == id))
            .Where(p => p != null)
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase);

        // Ids are resolved against the roster, unmatched ones dropped, and sorted by culture-aware
        // case-insensitive name, e.g. "bob", "Alice" becomes Alice, bob.
        foreach (var pModel in roster)
        {
            var vm = new EditablePlayerViewModel(pModel);

            if (pModel.Gender == Gender.Male)
            {
                MalePlayers.Add(vm);
            }
            else
            {
                FemalePlayers.Add(vm);
            }
        }

        _isNewProfile = false;

        // Navigate to the modal
        var modalPage = new SessionProfileEditorPage { BindingContext = this };
        // The modal binds to this same instance, so its commands act on the state filled above.
        await Shell.Current.Navigation.PushModalAsync(modalPage);
    }

    //Tab Side 
    [RelayCommand]
    private void TogglePlayerFromSession(EditablePlayerViewModel playerVm)
    {
        // Removal only touches the editor list; the profile's ids change only when SaveAsync runs.
        if (playerVm == null) return;

        // Identify which collection to update based on gender
        ObservableCollection<EditablePlayerViewModel> targetCollection =
            playerVm.Player.Gender == Gender.Male ? MalePlayers : FemalePlayers;

        // Just remove the player from the list
        targetCollection.Remove(playerVm);
    }


    [RelayCommand]
    private async Task Cancel()
    {
        // Name and player-list edits are discarded by resetting the shared state before closing.
        ClearContext();
        await Shell.Current.Navigation.PopModalAsync();
    }


    [RelayCommand(CanExecute = nameof(IsProfileNameValid))]
    private async Task SaveAsync()
    {
        // Male players come first, so saved ids list males then females.
        var combinedPlayers = MalePlayers.Concat(FemalePlayers).ToList();

        if (_isNewProfile)
        {
            _selectedProfile = new SessionProfile
            {
                TemplateName = ProfileName.Trim(),
                Settings = SettingsVm.GetUpdatedSettings(),
                SelectedPlayerIds = combinedPlayers.Select(p => p.Player.Id).ToList()
            };

            AvailableProfiles.Add(_selectedProfile);
        }
        else
        {
            // Edit mode with nothing selected returns without saving or closing the modal.
            if (_selectedProfile == null) return;

            _selectedProfile.TemplateName = ProfileName.Trim();
            _selectedProfile.Settings = SettingsVm.GetUpdatedSettings();
            _selectedProfile.SelectedPlayerIds = combinedPlayers.Select(p => p.Player.Id).ToList();

            // Assigning the same instance back at its index raises a Replace change, so bound
            // views redraw the edited item.
            int index = AvailableProfiles.IndexOf(_selectedProfile);
            if (index >= 0)
            {
                AvailableProfiles[index] = _selectedProfile;
            }
        }

        // Persist before clearing, since ClearContext drops the reference to the saved profile.
        await _playerService.SaveChangesAsync();

        ClearContext();
        await Shell.Current.Navigation.PopModalAsync();
    }

    /// <summary>
    /// Checks run in order (blank, under 2 trimmed characters, duplicate) and the first failure
    /// sets ErrorMessage; e.g. " a " trims to "a", length 1, and fails.
    /// </summary>
    private bool IsProfileNameValid
    {
        get
        {
            // Check for empty or whitespace
            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                ErrorMessage = "Profile name cannot be empty.";
                return false;
            }

            // Check for minimum length
            if (ProfileName.Trim().Length < 2)
            {
                ErrorMessage = "Name must be at least 2 characters long.";
                return false;
            }

            // Check for duplicates
            if (IsDuplicateName())
            {
                ErrorMessage = "A profile with this name already exists.";
                return false;
            }

            ErrorMessage = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Trims both sides and ignores case, so "Monday " matches "monday"; the profile being edited
    /// is excluded so keeping its own name is allowed.
    /// </summary>
    private bool IsDuplicateName()
    {
        if (AvailableProfiles == null) return false;

        return AvailableProfiles.Any(p =>
            p != _selectedProfile &&
            string.Equals(p.TemplateName?.Trim(), ProfileName?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Leaves _isNewProfile as is; AddSession and SelectProfile always set it before the editor
    /// opens again.
    /// </summary>
    private void ClearContext()
    {
        _selectedProfile = null;
        ProfileName = string.Empty;
        ErrorMessage = string.Empty;

        MalePlayers.Clear();
        FemalePlayers.Clear();

        SettingsVm.CurrentSettings = null;
    }

    [RelayCommand]
    private async Task AddSession()
    {
        // Reset transient UI states
        ProfileName = string.Empty;
        ErrorMessage = string.Empty;

        // A new profile starts from default settings rather than whatever the last editor session
        // left.
        SettingsVm.CurrentSettings = new SessionSettings();

        // Setup data context for new profile entry
        MalePlayers.Clear();
        FemalePlayers.Clear();

        _selectedProfile = null;
        // With no selected profile, SaveAsync must take the create branch.
        _isNewProfile = true;

        // Navigate to the modal
        var modalPage = new SessionProfileEditorPage { BindingContext = this };
        await Shell.Current.Navigation.PushModalAsync(modalPage);
    }

    /// <summary>
    /// Offers only roster players not yet in the editor; if none remain, an alert is shown instead
    /// of the popup.
    /// </summary>
    [RelayCommand]
    private async Task AddPlayerAsync()
    {
        // 1. Get all players currently active in this session editor
        var currentPlayers = MalePlayers.Concat(FemalePlayers);

        // 2. Filter the master roster to exclude those already added
        var availableMasterPlayers = _playerService.MasterRoster
            .Where(masterPlayer => !currentPlayers.Any(activePlayer => activePlayer.Player.Id == masterPlayer.Id))
            .ToList();

        // 3. Handle Empty State
        if (availableMasterPlayers.Count == 0)
        {
            await Shell.Current.DisplayAlertAsync(
                "Roster Full", 
                "All available players from your master roster are already added.", 
                "OK");
            return;
        }

        // 4. Initialize and Open the Popup
        var popup = new PlayerSelectionPopup(availableMasterPlayers);

        // Define the callback behavior right here
        popup.PlayerSelectedAction = (player) =>
        {
            // The callback may fire several times while the popup stays open, so each pick is
            // routed by gender, then removed from the popup's list and refreshed.
            if (player == null) return;

            // Redundant safety check to ensure no accidental duplicates occur during async execution
            var alreadyExists = MalePlayers.Concat(FemalePlayers).Any(p => p.Player.Id == player.Id);

            if (!alreadyExists)
            {
                var newVm = new EditablePlayerViewModel(player);

                // Route to the correct observable collection based on gender
                if (player.Gender == Gender.Male)
                {
                    MalePlayers.Add(newVm);
                }
                else
                {
                    FemalePlayers.Add(newVm);
                }

                // Remove from the popup's search list so it doesn't appear twice
                popup.AllPlayers.Remove(player);
                popup.Refresh();
            }
        };

        // Without a current page the popup is not shown and nothing is added.
        var currentPage = Shell.Current.CurrentPage;
        if (currentPage != null)
        {
            await currentPage.ShowPopupAsync(popup);
        }
    }

    /// <summary>
    /// Returns one destructive item that asks for confirmation before calling
    /// DeleteAllSessionsAsync; cancelling deletes nothing.
    /// </summary>
    public List<MenuItemModel> GetMenuItems()
    {
        return new List<MenuItemModel>
        {
            new MenuItemModel
            {
                Icon = "🗑",
                Text = "Delete ALL Sessions",
                IsDestructive = true,
                Action = async () =>
                {
                    // Without a current page there is nowhere to show the confirmation, so the
                    // action does nothing.
                    var currentPage = Shell.Current?.CurrentPage;
                    if (currentPage == null) return;

                    bool confirmed = await currentPage.DisplayAlertAsync(
                        "Delete All Session Profiles",
                        "This will permanently delete all session profiles. Continue?",
                        "Delete",
                        "Cancel");

                    if (confirmed)
                    {
                        await _playerService.DeleteAllSessionsAsync();
                    }
                }
            }
        };
    }
}
