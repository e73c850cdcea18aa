/*
 * Drives the session profile screens of a running app: creating, editing, cancelling, deleting and
 * preparing attendance, with restarts to check what was saved. SeedAsync starts a trial and writes
 * players and profiles straight into the player service. SessionsTabAsync loads data before
 * reading the tab's view model, and RestartAsync calls Host.Start first. Editor steps run through
 * view-model commands. Popups are handled by giving Answer before the command that opens them.
 */
using MauiStandIn;
using PrireTix.Here;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix.Tests;

public class SessionProfilesTests : AppTest
{
    /// <summary>
    /// Resolved anew through Application.Current each time, so after RestartAsync it reaches the
    /// restarted app's service.
    /// </summary>
    static IPlayerService Service => Application.Current!.Handler!.MauiContext!.Services.GetRequiredService<IPlayerService>();

    static async Task<SessionProfilesPageViewModel> SessionsTabAsync()
    {
        // Loading first lets the view model see the seeded roster and profiles when the tab is
        // shown.
        await Service.EnsureDataLoadedAsync();
        return (SessionProfilesPageViewModel)Host.ShowTab<SessionProfilesPage>().BindingContext!;
    }

    static async Task<Player[]> SeedAsync(string[] players, params string[] profiles)
    {
        await StartTrialAsync();
        await Service.EnsureDataLoadedAsync();
        // Even positions are female and odd ones male, so Ann and Cat are female and Bob male;
        // every profile selects all seeded players.
        var seeded = players.Select((name, i) => new Player { Name = name, Gender = i % 2 == 0 ? Gender.Female : Gender.Male }).ToArray();
        foreach (var p in seeded) Service.MasterRoster.Add(p);
        foreach (var name in profiles)
            Service.SavedSessions.Add(new SessionProfile { TemplateName = name, SelectedPlayerIds = seeded.Select(p => p.Id).ToList() });
        await Service.SaveChangesAsync();
        return seeded;
    }

    async Task<SessionProfilesPageViewModel> RestartAsync()
    {
        Host.Start();
        return await SessionsTabAsync();
    }

    async Task CreateProfileAsync(string name, params Player[] players)
    {
        var vm = await SessionsTabAsync();
        await vm.AddSessionCommand.ExecuteAsync(null);
        // AddSessionCommand must open the editor page before its fields are set.
        Assert.IsType<SessionProfileEditorPage>(Shell.Current!.CurrentPage);
        vm.ProfileName = name;
        // Settings are set through the settings view model's display values, so 'Singles' and
        // 'Competitive' must map back to the saved format and skill balance.
        var s = vm.SettingsVm;
        (s.SelectedCourtCount, s.SelectedFormat, s.SelectedSkillsMode, s.PreferMixedGames, s.SelectedGameDurationMinutes) = (6, "Singles", "Competitive", false, 12);
        Answer<PlayerSelectionPopup>(async p =>
        {
            // Players are picked through the popup's command before it is closed.
            foreach (var player in players) p.SelectPlayerCommand.Execute(player);
            await User.RaiseAsync(p, "OnCloseClicked");
        });
        await vm.AddPlayerCommand.ExecuteAsync(null);
        await vm.SaveCommand.ExecuteAsync(null);
        // Saving must return the shell to the profiles list.
        Assert.IsType<SessionProfilesPage>(Shell.Current!.CurrentPage);
    }

    [Fact]
    public async Task NewProfileKeepsNameSettingsAndPlayersAfterRestart()
    {
        var roster = await SeedAsync(["Ann", "Bob", "Cat"]);

        // The name is padded with spaces, and the saved profile must hold it trimmed.
        await CreateProfileAsync("  Tuesday Club ", roster[0], roster[1]);

        var profile = (await RestartAsync()).AvailableProfiles.Single();
        Assert.Equal("Tuesday Club", profile.TemplateName);
        Assert.Equal(new[] { roster[0].Id, roster[1].Id }.Order(), profile.SelectedPlayerIds.Order());
        var s = profile.Settings;
        // 'Competitive' comes back as BalanceSkills false, and player ids are compared without
        // regard to order.
        Assert.Equal((6, SessionFormat.Singles, false, false, 12), (s.CourtCount, s.Format, s.BalanceSkills, s.PreferMixedGames, s.GameDurationMinutes));
    }

    [Fact]
    public async Task PreparedAttendanceStoresExpectedGamesAndShowsPreparedText()
    {
        var roster = await SeedAsync(["Ann", "Bob", "Cat"], "Tuesday Club");
        var vm = await SessionsTabAsync();
        Answer<AttendancePopup>(async p =>
        {
            Assert.Equal(AttendancePopup.AttendanceMode.Preparation, p.Mode);
            Assert.Equal("", p.PreparedText);
            // Cat is marked absent and Ann's expected games set to 3 through a nested popup; Bob
            // is left unchanged.
            p.ToggleAttendanceCommand.Execute(p.Players.Single(a => a.Player.Name == "Cat"));
            var ann = p.Players.Single(a => a.Player.Name == "Ann");
            Answer<ExpectedGamesPopup>(async e => { e.ExpectedGames = 3; await User.RaiseAsync(e, "OnSaveClicked"); });
            p.AdjustExpectedGamesCommand.Execute(ann);
            // The expected-games command runs without being awaited, so Until waits for the value
            // before the attendance popup is saved.
            await Until(() => ann.ExpectedGames == 3);
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await vm.PrepareAttendanceCommand.ExecuteAsync(vm.AvailableProfiles.Single());

        vm = await RestartAsync();
        var profile = vm.AvailableProfiles.Single();
        // The stored map holds Ann with 3 and Bob with no count, and Cat does not appear in it.
        Assert.Equal(new Dictionary<Guid, int?> { [roster[0].Id] = 3, [roster[1].Id] = null }, profile.LastAttendanceExpectedGames);
        // The update time is local time within the last minute.
        Assert.InRange(profile.LastAttendanceUpdated!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Answer<AttendancePopup>(async p =>
        {
            Assert.StartsWith("Prepared: ", p.PreparedText);
            Assert.False(p.Players.Single(a => a.Player.Name == "Cat").IsPresent);
            Assert.Equal(3, p.Players.Single(a => a.Player.Name == "Ann").ExpectedGames);
            await User.RaiseAsync(p, "OnCancelClicked");
        });
        // Reopening shows the prepared text and restores Cat's absence and Ann's count; two
        // attendance popups were shown in all.
        await vm.PrepareAttendanceCommand.ExecuteAsync(profile);
        Assert.Equal(2, Screens.Count(s => s.View is AttendancePopup));
    }

    /// <summary>
    /// ' T ' trims to one character, and 'TUESDAY club ' matches the seeded 'Tuesday Club' ignoring
    /// case and the trailing space.
    /// </summary>
    [Theory]
    [InlineData("", "Profile name cannot be empty.")]
    [InlineData(" T ", "Name must be at least 2 characters long.")]
    [InlineData("TUESDAY club ", "A profile with this name already exists.")]
    public async Task EditorRefusesBadNames(string name, string error)
    {
        await SeedAsync([], "Tuesday Club");
        var vm = await SessionsTabAsync();
        await vm.AddSessionCommand.ExecuteAsync(null);

        vm.ProfileName = name;

        // Save stays disabled while the name is invalid, and ErrorMessage gives the reason.
        Assert.False(vm.SaveCommand.CanExecute(null));
        Assert.Equal(error, vm.ErrorMessage);
    }

    [Theory]
    [InlineData(SessionFormat.Singles, false, "Singles", "Competitive")]
    [InlineData(SessionFormat.Doubles, true, "Doubles", "Balanced")]
    public void SettingsControlMapsSettingsBothWays(SessionFormat format, bool balance, string formatText, string skillsText)
    {
        var vm = new SettingsControlViewModel
        {
            CurrentSettings = new SessionSettings { CourtCount = 3, Format = format, BalanceSkills = balance, PreferMixedGames = !balance, GameDurationMinutes = 9 }
        };
        Assert.Equal((3, formatText, skillsText, !balance, 9), (vm.SelectedCourtCount, vm.SelectedFormat, vm.SelectedSkillsMode, vm.PreferMixedGames, vm.SelectedGameDurationMinutes));

        // CurrentSettings is cleared before reading back, so GetUpdatedSettings must build its
        // result from the selected values alone.
        vm.CurrentSettings = null;
        var s = vm.GetUpdatedSettings();

        Assert.Equal((3, format, balance, !balance, 9), (s.CourtCount, s.Format, s.BalanceSkills, s.PreferMixedGames, s.GameDurationMinutes));
    }

    [Fact]
    public async Task CancelledEditLeavesProfileAsItWas()
    {
        var roster = await SeedAsync(["Ann", "Bob"], "Tuesday Club");
        var vm = await SessionsTabAsync();
        var profile = vm.AvailableProfiles.Single();

        // Name, courts, format and a player are changed, then cancelled; the same profile instance
        // must keep its seeded four doubles courts and both players.
        await vm.SelectProfileCommand.ExecuteAsync(profile);
        Assert.True(vm.SaveCommand.CanExecute(null));
        vm.ProfileName = "Friday";
        vm.SettingsVm.SelectedCourtCount = 9;
        vm.SettingsVm.SelectedFormat = "Singles";
        vm.TogglePlayerFromSessionCommand.Execute(vm.MalePlayers.Single());
        await vm.CancelCommand.ExecuteAsync(null);

        Assert.IsType<SessionProfilesPage>(Shell.Current!.CurrentPage);
        Assert.Same(profile, vm.AvailableProfiles.Single());
        Assert.Equal("Tuesday Club", profile.TemplateName);
        Assert.Equal((4, SessionFormat.Doubles), (profile.Settings.CourtCount, profile.Settings.Format));
        Assert.Equal(roster.Select(p => p.Id), profile.SelectedPlayerIds);
    }

    [Fact]
    public async Task AttendanceRefusesSaveUnderTwoPresent()
    {
        await SeedAsync(["Ann", "Bob"], "Tuesday Club");
        var vm = await SessionsTabAsync();
        Answer<AttendancePopup>(async p =>
        {
            // Removing one of two players leaves one present, below the two that saving needs.
            Assert.Equal(("2 players selected", true), (p.PlayerCountText, p.CanSave));
            p.ToggleAttendanceCommand.Execute(p.Players[0]);
            Assert.Equal(("1 players selected", false), (p.PlayerCountText, p.CanSave));
            await User.RaiseAsync(p, "OnCancelClicked");
        });

        await vm.PrepareAttendanceCommand.ExecuteAsync(vm.AvailableProfiles.Single());

        // Cancelling leaves the profile without an attendance time.
        Assert.Null(vm.AvailableProfiles.Single().LastAttendanceUpdated);
    }

    [Fact]
    public async Task DeleteProfileAndDeleteAllSessions()
    {
        await SeedAsync([], "Monday", "Tuesday", "Friday");
        var vm = await SessionsTabAsync();

        // Index 1 is 'Tuesday' in seeded order; after a restart the other two remain in their
        // order.
        await vm.DeleteProfileCommand.ExecuteAsync(vm.AvailableProfiles[1]);
        vm = await RestartAsync();
        Assert.Equal(["Monday", "Friday"], vm.AvailableProfiles.Select(p => p.TemplateName));

        var deleteAll = vm.GetMenuItems().Single(m => m.Text == "Delete ALL Sessions").Action!;
        // Declining the Delete All confirmation keeps both profiles; accepting it removes them
        // all, and a restart shows the deletion was saved.
        Answer(false);
        await deleteAll();
        Assert.Equal(2, vm.AvailableProfiles.Count);
        Answer(true);
        await deleteAll();

        Assert.Equal("Delete All Session Profiles", LastAlert.Title);
        Assert.Empty((await RestartAsync()).AvailableProfiles);
    }
}
