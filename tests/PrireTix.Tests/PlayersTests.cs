/*
 * Exercises the players tab of a running app: adding, editing, validating, sorting, searching and
 * deleting players, with restarts to check what was saved. AddAsync drives the editor popup and
 * waits for the AppDataChangedMessage that follows a save. TapAsync edits through a PlayerLabel's
 * tap, and PlayerService reads the service behind a given page. Results are compared as 'Name
 * Skill' strings per gender column. Confirmations are answered before the delete that raises them.
 */
using CommunityToolkit.Mvvm.Messaging;
using MauiStandIn;
using PrireTix.Controls;
using PrireTix.Here;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.Services;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix.Tests;

public class PlayersTests : AppTest
{
    [Fact]
    public async Task AddEditAndDeletePlayersAndFindTheRosterAfterARestart()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Ann Lee", Gender.Female, 3);
        await AddAsync(page, "Bob Ray", Gender.Male, 5);
        await AddAsync(page, "Cal Dunn", Gender.Male, 1);
        // The profile takes every roster id, so the test can later check that deleting a player
        // also drops its id from saved profiles.
        var players = PlayerService(page);
        players.SavedSessions.Add(new SessionProfile { TemplateName = "Tuesday", SelectedPlayerIds = players.MasterRoster.Select(p => p.Id).ToList() });
        await players.SaveChangesAsync();

        // The edit renames Bob Ray, switches him to female and raises skill once from 5 to 6,
        // giving 'Bea Ray 6' in the female column.
        Answer<PlayerEditorPopup>(async p =>
        {
            p.FindByName<Entry>("NameEntry").Text = "Bea Ray";
            await User.RaiseAsync(p, "OnFemaleClicked");
            await User.RaiseAsync(p, "OnIncreaseSkill");
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await TapAsync(vm, vm.MalePlayers.Single(p => p.Name == "Bob Ray"));

        // The true answer is given before the command, so its Delete Player confirmation is
        // accepted.
        Answer(true);
        await vm.DeletePlayerCommand.ExecuteAsync(vm.MalePlayers.Single(p => p.Name == "Cal Dunn"));
        Assert.Equal("Delete Player", LastAlert.Title);

        // Host.Start restarts the app and its page yields the new service; with Cal deleted, only
        // Ann's and Bea's ids remain in the profile.
        players = PlayerService(Host.Start());
        vm = (PlayersPageViewModel)Host.ShowTab<PlayersPage>().BindingContext;
        // Until waits for the reloaded roster rather than reading the columns at once.
        await Until(() => vm.FemalePlayers.Count == 2);
        Assert.Equal(["Ann Lee 3", "Bea Ray 6"], Roster(vm.FemalePlayers));
        Assert.Empty(vm.MalePlayers);
        Assert.Equal(2, players.SavedSessions.Single().SelectedPlayerIds.Count);
    }

    [Fact]
    public async Task TheEditorRefusesAnEmptyShortOrTakenNameAndStaysOpen()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Ann Lee", Gender.Female, 3);
        var refusals = new List<string>();

        // Three names are tried in one open editor: blank, one letter, and 'ann  LEE ', which is
        // trimmed, has its double space reduced to one and matches 'Ann Lee' ignoring case, as the
        // third message shows.
        Answer<PlayerEditorPopup>(async p =>
        {
            foreach (var name in new[] { "   ", "A", "ann  LEE " })
            {
                p.FindByName<Entry>("NameEntry").Text = name;
                await User.RaiseAsync(p, "OnSaveClicked");
                refusals.Add(p.FindByName<Label>("ValidationLabel").Text);
            }
            // Cancel closes the editor after the refusals, so the roster keeps only Ann Lee.
            await User.RaiseAsync(p, "OnCancelClicked");
        });
        await User.RaiseAsync(page, "OnAddPlayerTapped");

        Assert.Equal(
            ["Please enter a player name.", "Player names must contain at least 2 characters.", "A player named 'ann LEE' already exists."],
            refusals);
        Assert.Equal(["Ann Lee 3"], Roster(vm.FemalePlayers));
        Assert.Empty(vm.MalePlayers);
    }

    [Fact]
    public async Task EditingKeepsItsOwnNameInAnotherCase()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Bob Ray", Gender.Male, 5);

        Answer<PlayerEditorPopup>(async p =>
        {
            // Renaming to the player's own name in another case must be accepted, not reported as
            // taken.
            p.FindByName<Entry>("NameEntry").Text = "bob ray";
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await TapAsync(vm, vm.MalePlayers.Single());

        Assert.Equal(["bob ray 5"], Roster(vm.MalePlayers));
    }

    [Fact]
    public async Task SkillStaysWithin0And10()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        // Eleven increases from a new player's starting skill stop at 10, and eleven decreases
        // from 10 stop at 0.
        await AddAsync(page, "Ann Lee", Gender.Female, 11);
        Assert.Equal(["Ann Lee 10"], Roster(vm.FemalePlayers));

        Answer<PlayerEditorPopup>(async p =>
        {
            for (var i = 0; i < 11; i++)
                await User.RaiseAsync(p, "OnDecreaseSkill");
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        await TapAsync(vm, vm.FemalePlayers.Single());

        Assert.Equal(["Ann Lee 0"], Roster(vm.FemalePlayers));
    }

    [Fact]
    public async Task SearchFiltersBothColumnsAndSortCyclesFromNameToSkillAndBack()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Zoe Hart", Gender.Female, 2);
        await AddAsync(page, "Amy Cho", Gender.Female, 7);
        await AddAsync(page, "Mia Ross", Gender.Female, 2);
        await AddAsync(page, "Tom Wade", Gender.Male, 1);
        await AddAsync(page, "Ben Ash", Gender.Male, 9);
        await AddAsync(page, "Ron Bell", Gender.Male, 4);

        Assert.Equal(["Amy Cho 7", "Mia Ross 2", "Zoe Hart 2"], Roster(vm.FemalePlayers));
        Assert.Equal(["Ben Ash 9", "Ron Bell 4", "Tom Wade 1"], Roster(vm.MalePlayers));

        // One cycle sorts by skill ascending with ties by name: Mia Ross and Zoe Hart both have 2.
        vm.CycleSortCommand.Execute(null);
        Assert.Equal(["Mia Ross 2", "Zoe Hart 2", "Amy Cho 7"], Roster(vm.FemalePlayers));
        Assert.Equal(["Tom Wade 1", "Ron Bell 4", "Ben Ash 9"], Roster(vm.MalePlayers));

        // The search matches inside names regardless of case: 'rO' finds Ross and Ron in the two
        // columns.
        vm.SearchText = "rO";
        Assert.Equal(["Mia Ross 2"], Roster(vm.FemalePlayers));
        Assert.Equal(["Ron Bell 4"], Roster(vm.MalePlayers));

        // Clearing the search and cycling again restores the name order.
        vm.SearchText = "";
        vm.CycleSortCommand.Execute(null);
        Assert.Equal(["Amy Cho 7", "Mia Ross 2", "Zoe Hart 2"], Roster(vm.FemalePlayers));
        Assert.Equal(["Ben Ash 9", "Ron Bell 4", "Tom Wade 1"], Roster(vm.MalePlayers));
    }

    [Fact]
    public async Task DeleteAllPlayersEmptiesTheRosterAndEveryProfilesPlayers()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Ann Lee", Gender.Female, 3);
        await AddAsync(page, "Bob Ray", Gender.Male, 5);
        var players = PlayerService(page);
        players.SavedSessions.Add(new SessionProfile { TemplateName = "Tuesday", SelectedPlayerIds = players.MasterRoster.Select(p => p.Id).ToList() });
        await players.SaveChangesAsync();

        Answer(true);
        // The menu action is invoked directly, and its Delete All Players confirmation is
        // accepted.
        await vm.GetMenuItems().Single(i => i.Text == "Delete ALL Players").Action!();

        Assert.Equal("Delete All Players", LastAlert.Title);
        Assert.Empty(vm.FemalePlayers);
        Assert.Empty(vm.MalePlayers);
        // After a restart the roster is empty and the profile survives with no player ids.
        players = PlayerService(Host.Start());
        await players.EnsureDataLoadedAsync();
        Assert.Empty(players.MasterRoster);
        Assert.Empty(players.SavedSessions.Single().SelectedPlayerIds);
    }

    [Fact]
    public async Task CancelledConfirmsDeleteNothing()
    {
        await StartTrialAsync();
        var page = Host.ShowTab<PlayersPage>();
        var vm = (PlayersPageViewModel)page.BindingContext;
        await AddAsync(page, "Ann Lee", Gender.Female, 3);
        await AddAsync(page, "Bob Ray", Gender.Male, 5);

        // Both confirmations are declined, so two alerts are shown and both players remain in the
        // columns and in the service.
        Answer(false);
        await vm.DeletePlayerCommand.ExecuteAsync(vm.MalePlayers.Single());
        Answer(false);
        await vm.GetMenuItems().Single(i => i.Text == "Delete ALL Players").Action!();

        Assert.Equal(2, Screens.Count(s => s.Kind == "alert"));
        Assert.Equal(["Ann Lee 3"], Roster(vm.FemalePlayers));
        Assert.Equal(["Bob Ray 5"], Roster(vm.MalePlayers));
        Assert.Equal(2, PlayerService(page).MasterRoster.Count);
    }

    /// <summary>
    /// Adds one player through the editor popup: the name is typed, the gender chosen, and
    /// OnIncreaseSkill pressed skill times from the editor's starting value, which the rosters show
    /// to be 0.
    /// </summary>
    async Task AddAsync(PlayersPage page, string name, Gender gender, int skill)
    {
        Answer<PlayerEditorPopup>(async p =>
        {
            p.FindByName<Entry>("NameEntry").Text = name;
            await User.RaiseAsync(p, gender == Gender.Female ? "OnFemaleClicked" : "OnMaleClicked");
            for (var i = 0; i < skill; i++)
                await User.RaiseAsync(p, "OnIncreaseSkill");
            await User.RaiseAsync(p, "OnSaveClicked");
        });
        // The completion source is registered for AppDataChangedMessage before the add is raised,
        // so the save notice cannot arrive unheard; RunContinuationsAsynchronously keeps the
        // test's continuation from running inside the messenger's send.
        var saved = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        WeakReferenceMessenger.Default.Register<AppDataChangedMessage>(saved, (_, _) => saved.TrySetResult());
        // Each wait is capped at five seconds, so a missing popup or message fails the test
        // instead of hanging it.
        await User.RaiseAsync(page, "OnAddPlayerTapped").WaitAsync(TimeSpan.FromSeconds(5));
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // Unregistering removes the completion source from the shared default messenger, so later
        // messages no longer reach it.
        WeakReferenceMessenger.Default.UnregisterAll(saved);
    }

    /// <summary>
    /// Builds a standalone PlayerLabel bound to EditPlayerCommand with the player as parameter and
    /// raises its tap handler, so editing goes through the label's tap path.
    /// </summary>
    static Task TapAsync(PlayersPageViewModel vm, EditablePlayerViewModel player) =>
        User.RaiseAsync(new PlayerLabel { TapCommand = vm.EditPlayerCommand, TapCommandParameter = player }, "OnSimpleItemTapped")
            .WaitAsync(TimeSpan.FromSeconds(5));

    /// <summary>
    /// Resolves the service from the element's own handler, so a page from a restarted app yields
    /// that app's service.
    /// </summary>
    static IPlayerService PlayerService(Element element) => element.Handler!.MauiContext!.Services.GetRequiredService<IPlayerService>();

    /// <summary>
    /// Flattens a column to 'Name Skill' strings in display order.
    /// </summary>
    static IEnumerable<string> Roster(IEnumerable<EditablePlayerViewModel> column) => column.Select(p => $"{p.Name} {p.SkillLevel}");
}
