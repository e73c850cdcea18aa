/*
 * Runs a club session on the Games tab. StartSessionAsync seeds ten players and one profile into
 * the app's player service, saves them, shows the Games tab and starts a session from the view
 * model's menu, answering the profile pick and the attendance popup. The tests then drive the view
 * model's commands and menu items and the pages' handlers, and check the courts, the waiting
 * players, the notification label and the saved data. OnCourt and InSession are rebuilt from Vm on
 * every read. NextRoundAsync queues the next-round popup's answer before it runs the command that
 * shows that popup.
 */
using System.Reflection;
using MauiStandIn;
using PrireTix.Controls;
using PrireTix.Here;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix.Tests;

public class GamesTests : AppTest
{
    /// <summary>
    /// The saved profile's name, and also the item the selection popup picks to start the session.
    /// </summary>
    const string Profile = "Club Night";
    IPlayerService _data = null!;
    List<Player> _roster = null!;
    GamesPage _page = null!;

    GamesPageViewModel Vm => (GamesPageViewModel)_page.BindingContext;
    /// <summary>
    /// Courts without a game add no one.
    /// </summary>
    List<SessionPlayer> OnCourt => Vm.Courts.Where(c => c.Game != null).SelectMany(c => c.Game!.AllPlayers).ToList();
    /// <summary>
    /// Everyone in the session: players on court first, then the waiting players.
    /// </summary>
    List<SessionPlayer> InSession => [.. OnCourt, .. Vm.WaitingPlayers];

    // A profile of 10 players on 2 doubles courts, picked and confirmed on the Games tab
    async Task StartSessionAsync(Func<AttendancePopup, Task>? attend = null, int? firstPlayerGames = null)
    {
        var shell = await StartTrialAsync();
        // The player service comes from the app's own service provider, the one the shell's
        // handler carries.
        _data = shell.Handler!.MauiContext!.Services.GetRequiredService<IPlayerService>();
        // Loads the stored data first, so the players and profile added below join what was loaded
        // before it is saved.
        await _data.EnsureDataLoadedAsync();
        // Gender alternates between the first two values through i % 2; skill is i % 6 + 2, so
        // Player 1 is 3, Player 5 is 7 and Player 6 is 2.
        _roster = [.. Enumerable.Range(1, 10).Select(i => new Player { Name = $"Player {i}", Gender = (Gender)(i % 2), SkillLevel = i % 6 + 2 })];
        foreach (var player in _roster) _data.MasterRoster.Add(player);
        // Unless firstPlayerGames is given, the expected games stay null; otherwise every Id maps
        // to null except the first player's.
        _data.SavedSessions.Add(new SessionProfile
        {
            TemplateName = Profile,
            SelectedPlayerIds = [.. _roster.Select(p => p.Id)],
            Settings = new SessionSettings { CourtCount = 2, Format = SessionFormat.Doubles, GameDurationMinutes = 12 },
            LastAttendanceExpectedGames = firstPlayerGames is null ? null
                : _roster.ToDictionary(p => p.Id, p => p == _roster[0] ? firstPlayerGames : null)
        });
        // Saved before the Games tab shows, so the profile is there to be picked.
        await _data.SaveChangesAsync();

        _page = Host.ShowTab<GamesPage>();
        // Answers are queued in popup order: the profile is picked through SelectedItem, then
        // attendance runs the optional act and saves.
        Answer<SelectionPopup>(p =>
        {
            p.FindByName<CollectionView>("ItemsCollectionView").SelectedItem = Profile;
            return Task.CompletedTask;
        });
        Answer<AttendancePopup>(async p =>
        {
            if (attend != null) await attend(p);
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await MenuAsync("Start Session");
    }

    // The title bar's more menu, as the user taps its item
    Task MenuAsync(string item) => Vm.GetMenuItems().Single(m => m.Text == item).Action!();

    async Task NextRoundAsync(Action<NextRoundPopup>? tick = null)
    {
        // The tick runs on the popup before Generate is raised, so it can mark players as leaving.
        Answer<NextRoundPopup>(async p =>
        {
            tick?.Invoke(p);
            await User.RaiseAsync(p, "OnGenerateClicked");
        });
        await Vm.NextRoundCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Ten players on two doubles courts: eight play and two wait. The sorted Ids must match the
    /// roster one for one, so a missing or repeated player fails.
    /// </summary>
    [Fact]
    public async Task StartingFromAProfileDrawsRoundOneOnItsCourts()
    {
        await StartSessionAsync();

        Assert.Equal(2, Vm.Courts.Count);
        Assert.All(Vm.Courts, c => Assert.Equal(4, c.Game!.AllPlayers.Count()));
        Assert.Equal(2, Vm.WaitingPlayers.Count);
        Assert.Equal(_roster.Select(p => p.Id).Order(), InSession.Select(p => p.Player.Id).Order());
        // No popup page may be left open once the session has started.
        Assert.Empty(Shell.Current!.Navigation.ModalStack);
        Assert.Equal("Round 1", _page.FindByName<Label>("NotificationLabel").Text);
    }

    /// <summary>
    /// The radio decides where the guest is kept: Guest keeps them in neither list, Master adds
    /// them to the roster, Session adds them to the roster and the profile.
    /// </summary>
    [Theory]
    [InlineData("GuestRadio", false, false)]
    [InlineData("MasterRadio", true, false)]
    [InlineData("SessionRadio", true, true)]
    public async Task APlayerAddedAtTheStartPlaysAndIsKeptWhereChosen(string radio, bool inRoster, bool inProfile)
    {
        await StartSessionAsync(attendance =>
        {
            Answer<PlayerEditorPopup>(async p =>
            {
                p.FindByName<Entry>("NameEntry").Text = "Gail Guest";
                p.FindByName<RadioButton>(radio).IsChecked = true;
                await User.RaiseAsync(p, "OnSaveClicked");
            });
            // The editor popup's answer is queued above, before this tap opens it.
            return User.RaiseAsync(attendance, "OnGuestPlayerTapped");
        });

        var added = Assert.Single(InSession, p => p.Player.Name == "Gail Guest").Player;
        // Ten seeded players plus the guest.
        Assert.Equal(11, InSession.Count);
        Assert.Equal(inRoster, _data.MasterRoster.Contains(added));
        Assert.Equal(inProfile, _data.SavedSessions.Single().SelectedPlayerIds.Contains(added.Id));
    }

    [Fact]
    public async Task NextRoundPlaysTheWaitingAndLetsTheTickedLeave()
    {
        // The first player is expected to play one game, so after round one they are offered in
        // the popup's ready-to-leave list.
        await StartSessionAsync(firstPlayerGames: 1);
        var waited = Vm.WaitingPlayers.ToList();
        var done = Assert.Single(OnCourt, p => p.Player == _roster[0]);

        // Marks only that player as leaving; Assert.Single fails if they are not offered exactly
        // once.
        await NextRoundAsync(p => Assert.Single(p.PlayersReadyToLeave, r => r.SessionPlayer == done).IsLeaving = true);

        Assert.All(waited, p => Assert.Contains(p, OnCourt));
        Assert.DoesNotContain(done, InSession);
        // A player who leaves the session stays in the master roster.
        Assert.Contains(_roster[0], _data.MasterRoster);
        Assert.Equal("Round 2", _page.FindByName<Label>("NotificationLabel").Text);
    }

    [Fact]
    public async Task TappedPlayersRestLeaveAndDeletedOnesGo()
    {
        await StartSessionAsync();
        var resting = Vm.WaitingPlayers[0];
        var deleted = Vm.WaitingPlayers[1];
        var finished = OnCourt[0];

        // One tap on a waiting player is expected to rest them for the next round; two taps on a
        // player on court mark them finished.
        Vm.PlayerTappedCommand.Execute(resting);
        Vm.PlayerTappedCommand.Execute(finished);
        Vm.PlayerTappedCommand.Execute(finished);
        Vm.DeletePlayerCommand.Execute(deleted);
        Assert.Equal(Status.RestingNextRound, resting.Status);
        Assert.Equal(Status.PlayingFinished, finished.Status);
        await NextRoundAsync();

        Assert.Contains(resting, Vm.WaitingPlayers);
        Assert.DoesNotContain(finished, InSession);
        Assert.DoesNotContain(deleted, InSession);
        // Ten less the finished player and the deleted one.
        Assert.Equal(8, InSession.Count);
    }

    [Fact]
    public async Task RegenerateRedrawsTheLastRoundInItsPlace()
    {
        await StartSessionAsync();
        // Regenerate is offered only once there is a round after the first to redraw.
        Assert.DoesNotContain(Vm.GetMenuItems(), m => m.Text == "Regenerate Round");
        await NextRoundAsync();
        Assert.Contains(Vm.GetMenuItems(), m => m.Text == "Regenerate Round");

        await MenuAsync("Regenerate Round");

        // Round two replaced, not added to: 16 games is 2 rounds × 2 courts × 4 players, and 4
        // sit-outs is 2 rounds × 2 waiting.
        Assert.Equal("Round 2", _page.FindByName<Label>("NotificationLabel").Text);
        Assert.Equal(16, InSession.Sum(p => p.GamesPlayed));
        Assert.Equal(4, InSession.Sum(p => p.TotalSitOuts));
    }

    [Fact]
    public async Task OneCourtMidRoundKeepsTheRoundAsDrawnAndAppliesFromTheNext()
    {
        await StartSessionAsync();
        var drawn = InSession.ToList();
        Answer<SettingsPopup>(async p =>
        {
            var settings = (SettingsControlViewModel)p.BindingContext;
            Assert.Equal(2, settings.SelectedCourtCount);
            settings.SelectedCourtCount = 1;
            await User.RaiseAsync(p, "OnSaveClicked");
        });

        await MenuAsync("Session Settings");
        // The players drawn, in their order, must be unchanged until the next round.
        Assert.Equal(drawn, InSession);
        await NextRoundAsync();

        // From the next round on, one court of four players leaves six waiting.
        Assert.Equal(4, Assert.Single(Vm.Courts).Game!.AllPlayers.Count());
        Assert.Equal(6, Vm.WaitingPlayers.Count);
    }

    [Fact]
    public async Task SavingTheSessionAddsAProfileThatTheSameNameReplaces()
    {
        await StartSessionAsync();
        Answer<SelectionPopup>(async p =>
        {
            var entry = p.FindByName<Entry>("FilterEntry");
            // The name entry starts with the profile the session came from.
            Assert.Equal(Profile, entry.Text);
            entry.Text = "Friday Doubles";
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await MenuAsync("Save Session");
        var saved = Assert.Single(_data.SavedSessions, s => s.TemplateName == "Friday Doubles");
        Assert.Equal(_roster.Select(p => p.Id).Order(), saved.SelectedPlayerIds.Order());
        Assert.Equal(2, saved.Settings.CourtCount);

        Answer<SettingsPopup>(async p =>
        {
            ((SettingsControlViewModel)p.BindingContext).SelectedCourtCount = 3;
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await MenuAsync("Session Settings");
        // The entry now holds Friday Doubles, so this save replaces that profile instead of adding
        // a third.
        Answer<SelectionPopup>(p => User.RaiseAsync(p, "OnSaveClicked"));
        await MenuAsync("Save Session");

        Assert.Equal(2, _data.SavedSessions.Count);
        Assert.Equal(3, Assert.Single(_data.SavedSessions, s => s.TemplateName == "Friday Doubles").Settings.CourtCount);
        Assert.Equal("Session 'Friday Doubles' saved", _page.FindByName<Label>("NotificationLabel").Text);
        // A new start builds a new service provider that reads from disk, showing the profile was
        // saved.
        var restarted = Host.Start().Handler!.MauiContext!.Services.GetRequiredService<IPlayerService>();
        await restarted.EnsureDataLoadedAsync();
        Assert.Contains(restarted.SavedSessions, s => s.TemplateName == "Friday Doubles");
    }

    [Fact]
    public async Task TheTimerResetStopsItAtTheGameMinutes()
    {
        await StartSessionAsync();
        var timer = new CountdownTimerView { GameDurationMinutes = Vm.GameDurationMinutes };
        await User.RaiseAsync(timer, "OnControlTapped");
        // Polls up to 5 seconds, in 100 ms steps, until the countdown has moved.
        for (var i = 0; i < 50 && timer.RemainingTime == TimeSpan.FromMinutes(12); i++) await Task.Delay(100);
        Assert.True(timer.RemainingTime < TimeSpan.FromMinutes(12));

        // Setting the view model's trigger is expected to reset the time to the game minutes and
        // show the play sign again.
        timer.ResetTrigger = Vm.TimerResetTrigger;

        Assert.Equal(TimeSpan.FromMinutes(12), timer.RemainingTime);
        Assert.Equal("\u25b6", timer.FindByName<Label>("ControlLabel").Text);
    }

    [Fact]
    public async Task AtZeroTheTimerPlaysGameOverInALoopUntilStopped()
    {
        // Starting one second from zero makes the timer reach zero quickly.
        var timer = new CountdownTimerView { GameDurationMinutes = 12, RemainingTime = TimeSpan.FromSeconds(1) };
        var output = new StringWriter();
        var console = Console.Out;
        // Captures the console, where the audio prints its plays and stops; the finally block puts
        // it back for the other tests.
        Console.SetOut(output);
        try
        {
            await User.RaiseAsync(timer, "OnControlTapped");
            for (var i = 0; i < 50 && !output.ToString().Contains("[audio]"); i++) await Task.Delay(100);
            // A second tap stops the looping sound and resets the timer to the game minutes.
            await User.RaiseAsync(timer, "OnControlTapped");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("[audio] plays (loop)", output.ToString());
        Assert.Contains("[audio] stops", output.ToString());
        Assert.Equal(TimeSpan.FromMinutes(12), timer.RemainingTime);
    }

    [Fact]
    public async Task DisplayShowsTheActiveCourtsAndCloseReturns()
    {
        await StartSessionAsync();
        await User.RaiseAsync(_page, "DisplayTest_Clicked");
        var display = Assert.IsType<DisplayTestPage>(Shell.Current!.CurrentPage);

        // Calls the page's size handler by reflection with a wide size of 1600 by 400; the two
        // active courts are expected in one row of two columns.
        typeof(DisplayTestPage).GetMethod("OnSizeAllocated", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(display, [1600.0, 400.0]);

        var grid = display.FindByName<Grid>("DisplayGrid");
        Assert.Equal((1, 2), (grid.RowDefinitions.Count, grid.ColumnDefinitions.Count));
        Assert.Equal(2, grid.Children.Count);
        await User.RaiseAsync(display, "Close_Clicked");
        // Closing the display returns to the same Games page instance.
        Assert.Same(_page, Shell.Current.CurrentPage);
    }
}
