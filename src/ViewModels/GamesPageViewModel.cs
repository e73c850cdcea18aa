/*
 * Runs a play session on the Games tab from the menu actions that GetMenuItems builds. Starting a
 * session asks for a saved profile and confirms attendance in popups, adds any new players to the
 * roster, then builds fresh SessionPlayer objects and a new GameSession. Every draw, whether
 * first, next or regenerated, goes through DrawRoundAsync. It runs the generator on a worker
 * thread behind a modal page and then rebuilds Courts and WaitingPlayers from the last round.
 * _players, _session and _settings are the state handed to the generator, and most actions do
 * nothing until a session exists.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.Services;
using PrireTix.Views;

namespace PrireTix.ViewModels;

public partial class GamesPageViewModel : ObservableObject, IMoreMenuProvider
{
    /// <summary>
    /// Source of the roster and saved profiles, and where changes are saved.
    /// </summary>
    private readonly IPlayerService _playerService;
    /// <summary>
    /// One generator serves every round of every session on this page.
    /// </summary>
    private readonly SessionGenerationService _generationService = new();

    // The running session: its players, rounds and settings
    private readonly ObservableCollection<SessionPlayer> _players = [];
    /// <summary>
    /// Null until a session starts; NextRound, Regenerate, Settings and Save all return early while
    /// it is null.
    /// </summary>
    private GameSession? _session;
    private SessionSettings _settings = new();
    /// <summary>
    /// Offered as the default name when saving, and updated after each save.
    /// </summary>
    private string _profileName = string.Empty;

    /// <summary>
    /// Rebuilt by ShowRound after every draw.
    /// </summary>
    public ObservableCollection<CourtItem> Courts { get; } = [];
    /// <summary>
    /// Session players on no court this round, rebuilt with Courts.
    /// </summary>
    public ObservableCollection<SessionPlayer> WaitingPlayers { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRoundEditable))]
    private bool _isSessionActive;

    // Players can be changed while a session runs
    public bool IsRoundEditable => IsSessionActive;

    /// <summary>
    /// Refreshed from the settings on each ShowRound, so a changed duration shows from the next
    /// round drawn.
    /// </summary>
    [ObservableProperty]
    private int _gameDurationMinutes;

    /// <summary>
    /// Incremented after every draw, so each draw raises a change notification even though the
    /// number itself is never read here.
    /// </summary>
    [ObservableProperty]
    private int _timerResetTrigger;

    public GamesPageViewModel(IPlayerService playerService)
    {
        _playerService = playerService;
        // Starts at the default settings' 15 minutes until a profile is loaded.
        GameDurationMinutes = _settings.GameDurationMinutes;
    }

    private async Task StartSessionAsync()
    {
        // The roster and saved sessions must be loaded before they are read below.
        await _playerService.EnsureDataLoadedAsync();
        var page = Shell.Current.CurrentPage;

        // Pick a profile
        var names = _playerService.SavedSessions.Select(s => s.TemplateName).ToList();
        var chosen = (await page.ShowPopupAsync<string>(new SelectionPopup(names, "Start Session"))).Result;
        // A choice matching no profile name ends the start with nothing changed; with duplicate
        // names, the first profile wins.
        var profile = _playerService.SavedSessions.FirstOrDefault(s => s.TemplateName == chosen);
        if (profile == null) return;

        // Ids no longer in the master roster give null, which OfType<Player> drops, so deleted
        // players are simply left out.
        var profilePlayers = profile.SelectedPlayerIds
            .Select(id => _playerService.MasterRoster.FirstOrDefault(p => p.Id == id))
            .OfType<Player>()
            .ToList();

        // Confirm who came
        var popup = new AttendancePopup(profile.TemplateName, profilePlayers, profile.LastAttendanceExpectedGames,
            profile.LastAttendanceUpdated, AttendancePopup.AttendanceMode.ConfirmStart, _playerService)
        {
            OwnerPage = page
        };
        // A false or empty result returns before the roster or the current session is touched.
        if (!(await page.ShowPopupAsync<bool>(popup)).Result) return;

        // Cascade new players (guests stay in this session only)
        foreach (var newPlayerResult in popup.NewPlayers)
        {
            // MasterRoster adds to the roster only, SessionProfile also adds to this profile
            // without duplicating the id, and any other mode adds to neither.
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
        // Saved once after all additions, even when there were none.
        await _playerService.SaveChangesAsync();

        // New SessionPlayer objects mean every counter and history starts at zero for the new
        // session.
        _players.Clear();
        // Only ticked players join, each keeping the expected games entered in the popup.
        foreach (var attendee in popup.Players.Where(p => p.IsPresent))
            _players.Add(new SessionPlayer(attendee.Player) { ExpectedGames = attendee.ExpectedGames });

        // Copied so the running session never shares a settings object with the stored profile.
        _settings = CopySettings(profile.Settings);
        _profileName = profile.TemplateName;
        // A new GameSession drops all rounds of any previous session.
        _session = new GameSession();
        // Set before the draw so editing works as soon as the first round shows.
        IsSessionActive = true;

        await DrawRoundAsync();
    }

    [RelayCommand]
    private async Task NextRoundAsync()
    {
        if (_session == null) return;

        // Those who reached their expected games may leave now
        var ready = _players.Where(p => p.ExpectedGames.HasValue && p.GamesPlayed >= p.ExpectedGames).ToList();
        // Players with ExpectedGames set and GamesPlayed at or above it are offered for removal:
        // expected 3 with 3 played is offered, and no expected value is never offered. A null
        // result means the popup was dismissed, so no round is drawn.
        var result = (await Shell.Current.CurrentPage.ShowPopupAsync<NextRoundResult>(new NextRoundPopup(ready))).Result;
        if (result == null) return;

        // ToList takes the matches first, because removing from _players while enumerating it
        // would throw; players tapped to PlayingFinished leave even if they were not picked in the
        // popup.
        foreach (var player in _players.Where(p => result.PlayerIdsToRemove.Contains(p.Player.Id) || p.Status == Status.PlayingFinished).ToList())
            _players.Remove(player);

        await DrawRoundAsync();
    }

    private async Task RegenerateRoundAsync()
    {
        // Needs at least two rounds, the same condition under which GetMenuItems offers this
        // action.
        if (_session == null || _session.Rounds.Count < 2) return;

        // Must run before DrawRoundAsync, which draws from whatever state it leaves in _session
        // and _players.
        SessionGenerationService.PrepareLastRoundRegeneration(_session, _players);
        await DrawRoundAsync();
    }

    /// <summary>
    /// The generated command cycles the status: Waiting and RestingNextRound swap, while any other
    /// status, PlayingFinished included, becomes PlayingCarryOn, so a playing player goes CarryOn,
    /// RestNextRound, Finished and back to CarryOn.
    /// </summary>
    [RelayCommand]
    private void PlayerTapped(SessionPlayer player)
    {
        // Ignored with no session or a null parameter from the binding.
        if (!IsRoundEditable || player == null) return;

        // Waiting: rest next round and back; playing: rest next round, leave after this game, carry on
        player.Status = player.Status switch
        {
            Status.Waiting => Status.RestingNextRound,
            Status.RestingNextRound => Status.Waiting,
            Status.PlayingCarryOn => Status.PlayingRestNextRound,
            Status.PlayingRestNextRound => Status.PlayingFinished,
            _ => Status.PlayingCarryOn
        };
    }

    /// <summary>
    /// Removes the player from future draws and the waiting list at once; a game already drawn
    /// keeps its own player lists, so its court still shows the player.
    /// </summary>
    [RelayCommand]
    private void DeletePlayer(SessionPlayer player)
    {
        if (player == null) return;

        _players.Remove(player);
        WaitingPlayers.Remove(player);
    }

    private async Task SessionSettingsAsync()
    {
        if (_session == null) return;

        // The popup gets the current settings object, and a returned object replaces it; null
        // means cancelled.
        var result = (await Shell.Current.CurrentPage.ShowPopupAsync<SessionSettings>(new SettingsPopup(_settings))).Result;
        if (result == null) return;

        // Applies from the next round; the round being played stays as drawn
        _settings = result;
    }

    private async Task SaveSessionAsync()
    {
        if (_session == null) return;

        var names = _playerService.SavedSessions.Select(s => s.TemplateName).ToList();
        // Opens in save mode with the existing profile names, prefilled with the current profile
        // name.
        var popup = new SelectionPopup(names, "Save Session", saveMode: true, defaultText: _profileName);
        var name = (await Shell.Current.CurrentPage.ShowPopupAsync<string>(popup)).Result?.Trim();
        // A cancelled popup or a blank name saves nothing; Trim runs only on a non-null result.
        if (string.IsNullOrEmpty(name)) return;

        // Guests are not in the roster, so they are not saved
        await _playerService.SaveCurrentSessionAsync(new SessionProfile
        {
            TemplateName = name,
            Settings = CopySettings(_settings),
            SelectedPlayerIds = _players
                .Where(p => _playerService.MasterRoster.Any(r => r.Id == p.Player.Id))
                .Select(p => p.Player.Id)
                .ToList()
        });
        // Later saves offer this name as the default.
        _profileName = name;

        // The page shows the message as a notification through the messenger.
        WeakReferenceMessenger.Default.Send(new GamesPage.ShowNotificationMessage($"Session '{name}' saved"));
    }

    private async Task DrawRoundAsync()
    {
        // A modal page covers the screen while the round is generated.
        var generatingPage = new GeneratingPage();
        await Shell.Current.Navigation.PushModalAsync(generatingPage);

        // Draw off the UI thread
        var stopwatch = Stopwatch.StartNew();
        // The generator receives the live player list and settings; _session is non-null on every
        // path that reaches here.
        var round = await Task.Run(() => _generationService.GenerateRound(_session!, _players, _settings));
        // The elapsed time is handed to the modal page before it closes.
        await generatingPage.ShowCompletedAsync(stopwatch.Elapsed);
        // The modal closes before the collections are rebuilt.
        await Shell.Current.Navigation.PopModalAsync();

        ShowRound();
        TimerResetTrigger++;
        WeakReferenceMessenger.Default.Send(new GamesPage.ShowNotificationMessage($"Round {round.RoundNumber}"));
    }

    // Courts and waiting room for the last round drawn, active courts first
    private void ShowRound()
    {
        // The round just drawn is the last in the session.
        var round = _session!.Rounds[^1];

        Courts.Clear();
        // OrderBy is stable and false sorts before true, so with four courts and games on courts 1
        // and 3 the order is 1, 3, 2, 4.
        foreach (var court in Enumerable.Range(1, _settings.CourtCount)
                     .Select(n => new CourtItem { CourtNumber = n, Game = round.Games.FirstOrDefault(g => g.CourtNumber == n) })
                     .OrderBy(c => c.Game == null))
            Courts.Add(court);

        // Reference equality on SessionPlayer, since the same objects sit in the games and in
        // _players.
        var playing = round.Games.SelectMany(g => g.AllPlayers).ToHashSet();
        WaitingPlayers.Clear();
        // Everyone not on a court, including those marked to rest, keeps roster order.
        foreach (var player in _players.Where(p => !playing.Contains(p)))
            WaitingPlayers.Add(player);

        GameDurationMinutes = _settings.GameDurationMinutes;
    }

    /// <summary>
    /// A field-by-field copy; any new SessionSettings property needs a line here, or it is lost on
    /// start and on save.
    /// </summary>
    private static SessionSettings CopySettings(SessionSettings settings) => new()
    {
        CourtCount = settings.CourtCount,
        Format = settings.Format,
        BalanceSkills = settings.BalanceSkills,
        PreferMixedGames = settings.PreferMixedGames,
        GameDurationMinutes = settings.GameDurationMinutes
    };

    /// <summary>
    /// A backup file opened with the app: replace all data with it and show the Games tab.
    /// </summary>
    public async Task ImportAndNavigateAsync(Uri uri)
    {
        // There is nothing to show the prompt on until the Shell has a page.
        var page = Shell.Current?.CurrentPage;
        if (page == null) return;

        // An absolute file URI gives its file-system path; a relative one is used as written.
        string path = uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;

        bool confirm = await page.DisplayAlertAsync(
            "Import Backup",
            $"This will replace all players and sessions with those in {Path.GetFileName(path)}. Continue?",
            "Import", "Cancel");
        if (!confirm) return;

        // A missing file passes an empty string, so it ends in the same failure alert as a bad
        // file.
        string json = File.Exists(path) ? await File.ReadAllTextAsync(path) : string.Empty;
        if (!await _playerService.ImportNewDatabaseAsync(json))
        {
            await page.DisplayAlertAsync("Import Failed", "This file is not a PrireTix backup.", "OK");
            return;
        }

        // Games is the first tab
        Shell.Current!.CurrentItem.CurrentItem = Shell.Current.CurrentItem.Items[0];
    }

    /// <summary>
    /// Built fresh on every call, so the items follow the current session state.
    /// </summary>
    public List<MenuItemModel> GetMenuItems()
    {
        var items = new List<MenuItemModel>
        {
            new MenuItemModel { Icon = "▶", Text = "Start Session", Action = StartSessionAsync }
        };

        // Before any session exists, only Start Session is offered.
        if (_session == null) return items;

        // Regenerating needs an earlier round to fall back to, so it appears from round two.
        if (_session.Rounds.Count >= 2)
            items.Add(new MenuItemModel { Icon = "🔄", Text = "Regenerate Round", Action = RegenerateRoundAsync });
        items.Add(new MenuItemModel { Icon = "⚙", Text = "Session Settings", Action = SessionSettingsAsync });
        items.Add(new MenuItemModel { Icon = "💾", Text = "Save Session", Action = SaveSessionAsync });

        return items;
    }
}
