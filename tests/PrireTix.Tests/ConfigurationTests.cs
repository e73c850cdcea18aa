/*
 * Drives the more menu's Import Configuration and Share Configuration items, and the opening of a
 * backup file through the host, against the app's JSON data file in each test's own data folder.
 * Each test seeds that file through StartAsync, then queues the user's answers in the order the
 * screens will appear: the menu pick, a file path, a popup action, a confirmation. It then taps
 * and reads the saved file back to check the roster and profiles. Choose and TapMoreAsync share
 * _menu and _chosen: the queued popup answer fills them when the menu shows, and the tap then
 * waits on _chosen.
 */
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using MauiStandIn;
using PrireTix.Controls;
using PrireTix.Here;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Popups;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix.Tests;

public class ConfigurationTests : AppTest
{
    /// <summary>
    /// These are static, so every test uses the same four objects; Incoming reuses Ann's Id, so an
    /// import meets her again by Id even though her name and skill differ.
    /// </summary>
    static readonly Player Ann = new() { Name = "Ann", Gender = Gender.Female, SkillLevel = 3 };
    static readonly Player Dan = new() { Name = "Dan", SkillLevel = 5 };
    static readonly Player Ben = new() { Name = "Ben", SkillLevel = 4 };
    static readonly Player Cat = new() { Name = "Cat", Gender = Gender.Female, SkillLevel = 6 };

    /// <summary>
    /// A profile holds only its players' Ids; the players themselves live in the roster passed to
    /// Data.
    /// </summary>
    static SessionProfile Profile(string name, params Player[] players) =>
        new() { TemplateName = name, SelectedPlayerIds = [.. players.Select(p => p.Id)] };

    static AppData Data(Player[] roster, params SessionProfile[] profiles) => new() { MasterRoster = [.. roster], SavedSessions = [.. profiles] };

    // The club's own data: Ann and Dan play on Monday.
    static readonly AppData Club = Data([Ann, Dan], Profile("Monday", Ann, Dan));

    // A file from another club: Ann renamed and rated higher, Ben and Cat new.
    static readonly AppData Incoming = Data(
        [new Player { Id = Ann.Id, Name = "Annie", Gender = Gender.Female, SkillLevel = 9 }, Ben, Cat],
        Profile("Tuesday", Ann, Ben), Profile("Friday", Cat));

    /// <summary>
    /// This is the folder FileSystem.AppDataDirectory creates under the data folder; the tests both
    /// seed the app's data and read it back here.
    /// </summary>
    string DataFile => Path.Combine(DataFolder, "AppData", "priretix.json");

    /// <summary>
    /// Reads the file again on every access, so it shows what the app last wrote to disk.
    /// </summary>
    AppData Saved => JsonSerializer.Deserialize<AppData>(File.ReadAllText(DataFile))!;

    /// <summary>
    /// Keeps the list's order, so the assertions check order as well as content; Ann and Dan give
    /// "Ann:3, Dan:5".
    /// </summary>
    static string Roster(IEnumerable<Player> players) => string.Join(", ", players.Select(p => $"{p.Name}:{p.SkillLevel}"));

    static string Profiles(AppData data) => string.Join(", ", data.SavedSessions.Select(s => s.TemplateName));

    /// <summary>
    /// Creates any missing folder, which "AppData/priretix.json" needs before the app has made
    /// AppData. It returns the full path, which the tests queue as the file picker's answer.
    /// </summary>
    string WriteFile(string name, string text)
    {
        var path = Path.Combine(DataFolder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    string WriteFile(string name, AppData data) => WriteFile(name, JsonSerializer.Serialize(data));

    PlayersPageViewModel Players = null!;

    /// <summary>A trial started on a data file holding <paramref name="data"/> (none if null), showing the Players tab.</summary>
    async Task<AppShell> StartAsync(AppData? data)
    {
        // Written before the trial starts, so the app finds it when it first loads.
        if (data != null)
            WriteFile("AppData/priretix.json", data);
        var shell = await StartTrialAsync();
        Players = (PlayersPageViewModel)Host.ShowTab<PlayersPage>().BindingContext;
        // With seeded data, waits until the Players view model shows a roster; with none, nothing
        // is loaded and the wait ends at once.
        await Until(() => data == null || Players.MasterRoster.Any());
        return shell;
    }

    /// <summary>
    /// Filled by the popup answer that Choose queues. _chosen starts completed, so TapMoreAsync
    /// does not hang when no menu was answered.
    /// </summary>
    List<MenuItemModel> _menu = [];
    Task _chosen = Task.CompletedTask;

    /// <summary>Queues the more menu's answer: the item called <paramref name="text"/> is tapped.</summary>
    void Choose(string text) => Answer<FlyoutMenuPopup>(p =>
    {
        _menu = (List<MenuItemModel>)((FlyoutMenu)p.Content!).FindByName<CollectionView>("MenuList").ItemsSource!;
        // The item becomes the BindingContext of the default sender Label; the returned task is
        // kept so TapMoreAsync waits for the item's own run to finish as well.
        return _chosen = User.RaiseAsync(p.Content!, "MenuItemTapped", _menu.Single(i => i.Text == text));
    });

    /// <summary>A tap on the more icon; completes when the chosen item has run.</summary>
    async Task TapMoreAsync(AppShell shell)
    {
        await User.RaiseAsync(shell, "OnMoreClicked");
        await _chosen;
    }

    /// <summary>
    /// Acts as a tap that ticks the named profile's box: a CheckBox bound to that profile, with the
    /// checked value true.
    /// </summary>
    static Task CheckProfileAsync(Popup popup, string name)
    {
        var profile = popup.FindByName<CollectionView>("ProfilesCollectionView").ItemsSource!
            .Cast<SessionProfile>().Single(p => p.TemplateName == name);
        return User.RaiseAsync(popup, "OnProfileCheckedChanged",
            sender: new CheckBox { BindingContext = profile }, args: new CheckedChangedEventArgs(true));
    }

    /// <summary>
    /// Expects the Players tab's own item first, then a separator with empty text, then the common
    /// items. It also expects exactly two popups, the menu and then About.
    /// </summary>
    [Fact]
    public async Task MoreMenuOnPlayersTabListsItsItemThenTheCommonOnesAndRunsTheChosenOne()
    {
        var shell = await StartAsync(null);
        Choose("About");

        await TapMoreAsync(shell);

        Assert.Equal(["Delete ALL Players", "", "Import Configuration", "Share Configuration", "User Guide", "About"],
            _menu.Select(i => i.Text));
        Assert.True(_menu[1].IsSeparator);
        Assert.Equal(["FlyoutMenuPopup", "AboutPopup"], Screens.Where(s => s.Kind == "popup").Select(s => s.Title));
    }

    /// <summary>
    /// Traced with Club and Incoming: Replace keeps only the incoming data. Merge updates Ann by Id
    /// to Annie:9, keeps Dan and adds Ben and Cat. Selected adds only Tuesday and its players Annie
    /// and Ben, while Cat, who is only in Friday, stays out.
    /// </summary>
    [Theory]
    [InlineData("ReplaceAllRadio", "Annie:9, Ben:4, Cat:6", "Tuesday, Friday")]
    [InlineData("MergeAllRadio", "Annie:9, Dan:5, Ben:4, Cat:6", "Monday, Tuesday, Friday")]
    [InlineData("SelectedProfilesRadio", "Annie:9, Dan:5, Ben:4", "Monday, Tuesday")]
    public async Task ImportReplacesMergesOrAddsTheSelectedProfilesWithTheirPlayers(string mode, string roster, string profiles)
    {
        var shell = await StartAsync(Club);
        Choose("Import Configuration");
        // Queued in the order the screens come: the picked file's path, then the import popup,
        // then true for the confirming alert.
        Answer(WriteFile("club.json", Incoming));
        Answer<ImportConfigurationPopup>(async p =>
        {
            p.FindByName<RadioButton>(mode).IsChecked = true;
            if (mode == "SelectedProfilesRadio")
                await CheckProfileAsync(p, "Tuesday");
            await User.RaiseAsync(p, "OnContinueClicked");
        });
        Answer(true);

        await TapMoreAsync(shell);

        Assert.Equal("Success", LastAlert.Title);
        Assert.Equal(roster, Roster(Saved.MasterRoster));
        Assert.Equal(profiles, Profiles(Saved));
    }

    /// <summary>
    /// One text is not JSON at all; the other is JSON but not a configuration. Each should get its
    /// own message.
    /// </summary>
    [Theory]
    [InlineData("not a configuration", "The selected file contains invalid JSON.")]
    [InlineData("""{ "Version": 2 }""", "The selected file is not a valid PrireTix configuration.")]
    public async Task ImportOfAFileThatIsNotAConfigurationGetsItsAlertAndChangesNothing(string text, string message)
    {
        var shell = await StartAsync(Club);
        // Captured so the file can be compared exactly once the import has been refused.
        var before = File.ReadAllText(DataFile);
        Choose("Import Configuration");
        Answer(WriteFile("other.json", text));

        await TapMoreAsync(shell);

        Assert.Equal(("Invalid Configuration", message), (LastAlert.Title, LastAlert.Message));
        // The import popup must not appear for a rejected file.
        Assert.DoesNotContain(Screens, s => s.View is ImportConfigurationPopup);
        Assert.Equal(before, File.ReadAllText(DataFile));
    }

    [Fact]
    public async Task ShareSelectedProfilesWritesADatedFileWithOnlyTheirPlayers()
    {
        var shell = await StartAsync(Data([Ann, Dan, Ben], Profile("Monday", Ann, Dan), Profile("Tuesday", Ben)));
        Choose("Share Configuration");
        // Starts true, so the assertion fails if the popup answer never ran.
        var tickShownOnReuse = true;
        Answer<ShareConfigurationPopup>(async p =>
        {
            p.FindByName<RadioButton>("SelectedProfilesRadio").IsChecked = true;
            var list = p.FindByName<CollectionView>("ProfilesCollectionView");
            // Builds one row from the list's template and rebinds it as a scrolling list would. A
            // tick made for Monday is expected to clear when the row shows Tuesday, so only Monday
            // ends up selected.
            var row = (Grid)list.ItemTemplate!.CreateContent();
            var box = row.Children.OfType<CheckBox>().Single();
            var profiles = list.ItemsSource!.Cast<SessionProfile>().ToList();
            row.BindingContext = profiles[0];
            box.IsChecked = true;
            row.BindingContext = profiles[1]; // the list scrolls and reuses Monday's row for Tuesday
            tickShownOnReuse = box.IsChecked;
            await User.RaiseAsync(p, "OnActionClicked");
        });

        await TapMoreAsync(shell);

        Assert.False(tickShownOnReuse);

        // The share should leave exactly one file in the cache folder, named after the profile and
        // today's local date in day-month-year form.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(DataFolder, "Cache")));
        Assert.Equal($"PrireTix-Monday-{DateTime.Now:dd-MM-yyyy}.json", Path.GetFileName(file));
        var shared = JsonSerializer.Deserialize<AppData>(File.ReadAllText(file))!;
        // Only Monday's players go into the shared file: Ann and Dan, but not Ben.
        Assert.Equal("Ann:3, Dan:5", Roster(shared.MasterRoster));
        Assert.Equal("Monday", Profiles(shared));
    }

    [Fact]
    public async Task ShareWithNoDataFileYetGetsNoData()
    {
        // With no data file, sharing is expected to give a No Data alert and still create no data
        // file.
        var shell = await StartAsync(null);
        Choose("Share Configuration");
        Answer<ShareConfigurationPopup>(p => User.RaiseAsync(p, "OnActionClicked"));

        await TapMoreAsync(shell);

        Assert.Equal("No Data", LastAlert.Title);
        Assert.False(File.Exists(DataFile));
    }

    [Fact]
    public async Task OpeningABackupFileReplacesTheRosterAndShowsTheGamesTab()
    {
        await StartAsync(Club);
        var path = WriteFile("club.courtzbackup", Incoming);
        // Accepts the Import Backup alert that opening the file shows.
        Answer(true);

        Host.OpenLink(new Uri(path));

        // Opening the file finishes on its own after OpenLink returns, so the test polls until the
        // Games tab is current.
        await Until(() => Shell.Current.CurrentPage is GamesPage);
        Assert.Equal("Import Backup", Screens.Single(s => s.Kind == "alert").Title);
        Assert.Equal("Annie:9, Ben:4, Cat:6", Roster(Saved.MasterRoster));
        // The Players view model's roster is expected to change too, not only the file on disk.
        Assert.Equal("Annie:9, Ben:4, Cat:6", Roster(Players.MasterRoster));
    }

    [Fact]
    public async Task OpeningAFileThatIsNotABackupGetsImportFailedAndChangesNothing()
    {
        await StartAsync(Club);
        var before = File.ReadAllText(DataFile);
        var path = WriteFile("broken.json", "not a backup");
        // Accepts the first alert the open shows, should one come before the file is read.
        Answer(true);

        Host.OpenLink(new Uri(path));

        // Screens is locked because the hook adds to it from the app's own flow while this test
        // polls.
        await Until(() => { lock (Screens) return Screens.Any(s => s.Title == "Import Failed"); });
        Assert.Equal(before, File.ReadAllText(DataFile));
        Assert.Equal("Ann:3, Dan:5", Roster(Players.MasterRoster));
    }
}
