/*
 * A popup for marking which players attend a session, optionally setting each player's expected
 * games, and adding players from the master roster or as new guests; it closes with true on save
 * and false on cancel. The constructor wraps each player in an AttendancePlayer, takes presence
 * from the last-attendance map when that map has entries, records which IDs start present, and
 * builds paired display rows. The handler for each AttendancePlayer's AttendanceChanged event
 * refreshes the count text, save state and prepared label. Child popups open through OwnerPage,
 * which the expected-games and guest actions need to be set.
 */
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using PrireTix.Controls;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Services;
using PrireTix.Popups;
using Microsoft.Maui.Controls.Xaml;

namespace PrireTix.Views;

public partial class AttendancePopup : Popup<bool>
{
    private readonly IPlayerService _playerService;
    /// <summary>
    /// IDs present when construction finished, never updated afterwards; AttendanceChanged compares
    /// current presence against this set.
    /// </summary>
    private readonly HashSet<Guid> _originalAttendance;

    public enum AttendanceMode
    {
        Preparation,
        ConfirmStart
    }

    private DateTime? _preparedTime;

    public ObservableCollection<AttendancePlayer> Players { get; } = [];

    public ObservableCollection<AttendanceRow> AttendanceRows { get; } = [];
    
    public List<PlayerEditorResult> NewPlayers { get; } = new();

    public AttendanceMode Mode { get; }

    public Page? OwnerPage { get; set; }

    /// <summary>
    /// Flips presence and ignores a null parameter; it reads no popup state.
    /// </summary>
    public ICommand ToggleAttendanceCommand { get; } = new Command<AttendancePlayer>(player =>
    {
        if (player == null) return;
        player.IsPresent = !player.IsPresent;
    });

    public AttendancePopup(
        string sessionName,
        IEnumerable<Player> players,
        Dictionary<Guid, int?>? lastAttendanceExpectedGames,
        DateTime? preparedTime,
        AttendanceMode mode, 
        IPlayerService playerService)
    {
        InitializeComponent();

        AdjustExpectedGamesCommand = new Command<AttendancePlayer>(async player =>
        {
            if (player == null) return;
            await OnAdjustExpectedGamesAsync(player);
        });

        Mode = mode;

        PreparedTime = preparedTime;

        _playerService = playerService;

        // Guards against an accidental dismissal mid-edit.
        CanBeDismissedByTappingOutsideOfPopup = false;
        
        SessionTitle.Text = sessionName;

        var lastAttendance = lastAttendanceExpectedGames ?? new Dictionary<Guid, int?>();

        foreach (var player in players)
        {
            var attendancePlayer = new AttendancePlayer(player);

            // Presence is overwritten only when the previous map has entries. With map {A: 3} and
            // players A and B, A becomes present with 3 expected games and B absent; with a null
            // or empty map, each player keeps AttendancePlayer's initial IsPresent.
            if (lastAttendance.Count > 0)
            {
                if (lastAttendance.TryGetValue(player.Id, out var expectedGames))
                {
                    attendancePlayer.IsPresent = true;
                    attendancePlayer.ExpectedGames = expectedGames;
                }
                else
                {
                    attendancePlayer.IsPresent = false;
                }
            }

            // Subscribing here means later presence changes refresh the count and prepared label.
            attendancePlayer.AttendanceChanged += AttendancePlayer_AttendanceChanged;
            Players.Add(attendancePlayer);
        }

        // Taken after pre-marking, so the prepared label stays visible until the selection differs
        // from what was loaded.
        _originalAttendance = Players
            .Where(p => p.IsPresent)
            .Select(p => p.Player.Id)
            .ToHashSet();

        RebuildAttendanceRows();
        
        BindingContext = this;

        // BindingContext is assigned after the rows are built, so the computed properties are
        // announced explicitly here.
        UpdatePlayerCount();
        OnPropertyChanged(nameof(PreparedText));
    }

    /// <summary>
    /// Empty in ConfirmStart mode, when no time is set, or once the selection differs from the
    /// initial set.
    /// </summary>
    public string PreparedText =>
        Mode == AttendanceMode.Preparation && PreparedTime is not null && !AttendanceChanged
            ? $"Prepared: {PreparedTime:ddd d MMM HH:mm}"
            : string.Empty;

    public DateTime? PreparedTime
    {
        get => _preparedTime;
        set
        {
            if (_preparedTime == value) return;
            _preparedTime = value;
            OnPropertyChanged(nameof(PreparedTime));
            OnPropertyChanged(nameof(PreparedText));
        }
    }
    
    public static string Subtitle => "Attendance";

    public string PrimaryButtonText =>
        Mode == AttendanceMode.ConfirmStart
            ? "Start Session"
            : "Save";

    public string PlayerCountText =>
        Mode == AttendanceMode.ConfirmStart
            ? $"{Players.Count(p => p.IsPresent)} players present"
            : $"{Players.Count(p => p.IsPresent)} players selected";

    /// <summary>
    /// At least two present players are required; with one, CanSave is false and SaveOpacity drops
    /// to 0.45.
    /// </summary>
    public bool CanSave => Players.Count(p => p.IsPresent) >= 2;

    public double SaveOpacity => CanSave ? 1.0 : 0.45;

    public bool ShowGuestButton => Mode == AttendanceMode.ConfirmStart;

    public ICommand AdjustExpectedGamesCommand { get; }

    private async Task OnAdjustExpectedGamesAsync(AttendancePlayer player)
    {
        var popup = new ExpectedGamesPopup(player.Player.Name, player.ExpectedGames);

        var result = await OwnerPage!.ShowPopupAsync<ExpectedGamesResult>(popup);
        // A tap-outside dismissal or a null result leaves the player's expected games unchanged.
        if (result.WasDismissedByTappingOutsideOfPopup || result.Result == null)
            return;

        player.ExpectedGames = result.Result.ExpectedGames;
    }
    
    private void AttendancePlayer_AttendanceChanged(object? sender, EventArgs e)
    {
        UpdatePlayerCount();
        OnPropertyChanged(nameof(PreparedText));
    }
    
    private void AttendanceTapped(object sender, TappedEventArgs e)
    {
        if (sender is BindableObject bindable
            && bindable.BindingContext is AttendancePlayer player)
        {
            player.IsPresent = !player.IsPresent;
        }
    }

    private void OnSelectAllTapped(object? sender, EventArgs e)
    {
        foreach (var p in Players)
            p.IsPresent = true;
    }

    private void OnClearAllTapped(object? sender, EventArgs e)
    {
        foreach (var p in Players)
            p.IsPresent = false;
    }

    /// <summary>
    /// The editor receives the full master roster as ExistingPlayers. Results with a save mode
    /// other than ExistingOnly are also kept in NewPlayers; every non-null result is added to
    /// attendance as present.
    /// </summary>
    private async void OnGuestPlayerTapped(object sender, TappedEventArgs e)
    {
        var popup = new PlayerEditorPopup(new Player(), isNewPlayer: true)
        {
            ExistingPlayers = _playerService.MasterRoster.ToList(),
            ShowDestinationOptions = true
        };

        var result = await OwnerPage!.ShowPopupAsync<PlayerEditorResult>(popup);
        if (result == null || result.WasDismissedByTappingOutsideOfPopup || result.Result == null)
            return;

        if (result.Result.SaveMode != PlayerSaveMode.ExistingOnly)
        {
            NewPlayers.Add(result.Result);
        }

        AddAttendancePlayer(result.Result.Player);
    }

    private async void OnAddExistingTapped(object sender, TappedEventArgs e)
    {
        // Offers only roster players whose Id is not already in the attendance list.
        var availablePlayers = _playerService.MasterRoster
            .Where(player => Players.All(ap => ap.Player.Id != player.Id))
            .ToList();

        var popup = new PlayerSelectionPopup(availablePlayers);
        // The selection popup stays open; each pick is added here and removed from its list, so
        // the same player cannot be added twice.
        popup.PlayerSelectedAction = player =>
        {
            if (player == null)
                return;

            AddAttendancePlayer(player);
            popup.AllPlayers.Remove(player);
            popup.Refresh();
        };

        if (OwnerPage != null)
        {
            await OwnerPage.ShowPopupAsync(popup);
        }
    }

    /// <summary>
    /// Added players start present; because they were not in the initial set, adding one counts as
    /// an attendance change and hides the prepared label.
    /// </summary>
    private void AddAttendancePlayer(Player player)
    {
        var attendancePlayer = new AttendancePlayer(player)
        {
            IsPresent = true
        };

        attendancePlayer.AttendanceChanged += AttendancePlayer_AttendanceChanged;
        Players.Add(attendancePlayer);

        // Rows are rebuilt rather than appended so the name ordering stays correct.
        RebuildAttendanceRows();
        UpdatePlayerCount();
        OnPropertyChanged(nameof(PreparedText));
    }
    
    private void RebuildAttendanceRows()
    {
        // Males fill the left column and females the right, each sorted by name ignoring case and
        // paired by index. With 3 males and 1 female there are 3 rows, and rows 2 and 3 have a
        // null right player. Players with any other gender value appear in no row but still count
        // toward presence.
        AttendanceRows.Clear();

        var males = Players
            .Where(p => p.Player.Gender == Gender.Male)
            .OrderBy(p => p.Player.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var females = Players
            .Where(p => p.Player.Gender == Gender.Female)
            .OrderBy(p => p.Player.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var count = Math.Max(males.Count, females.Count);

        for (var i = 0; i < count; i++)
        {
            AttendanceRows.Add(new AttendanceRow
            {
                LeftPlayer = i < males.Count ? males[i] : null,
                RightPlayer = i < females.Count ? females[i] : null
            });
        }
    }

    private void UpdatePlayerCount()
    {
        OnPropertyChanged(nameof(PlayerCountText));
        OnPropertyChanged(nameof(CanSave));
        OnPropertyChanged(nameof(SaveOpacity));
    }

    /// <summary>
    /// Set comparison ignores order, so toggling a player off and back on restores the unchanged
    /// state.
    /// </summary>
    private bool AttendanceChanged =>
        !_originalAttendance.SetEquals(Players.Where(p => p.IsPresent).Select(p => p.Player.Id));

    private async void OnCancelClicked(object? sender, EventArgs e) => await CloseAsync(false);

    private async void OnSaveClicked(object? sender, EventArgs e) => await CloseAsync(true);
}
