using CommunityToolkit.Maui.Views;
using MauiStandIn;
using PrireTix.Here;
using PrireTix.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrireTix.Tests;

/// <summary>
/// Each test runs the app as the host starts it, on a data folder of its own, and answers the screens it shows
/// in order through the stand-in's user hook; a screen with no queued answer is cancelled (a popup closed).
/// </summary>
public abstract class AppTest : IDisposable
{
    readonly Queue<Func<Screen, Task<object?>>> _answers = new();
    protected readonly List<Screen> Screens = [];
    protected readonly string DataFolder = Directory.CreateTempSubdirectory("priretix-").FullName;

    protected AppTest()
    {
        // The data folder variable and User.Hook are process-wide, which is why the assembly runs
        // tests one at a time. Each test points both at its own folder and answers.
        Environment.SetEnvironmentVariable("PRIRETIX_DATA", DataFolder);
        User.Hook = async screen =>
        {
            // Locked because the hook can run on thread-pool threads while a test polls Screens.
            lock (Screens) Screens.Add(screen);
            if (_answers.TryDequeue(out var answer))
                return await answer(screen);
            if (screen.View is Popup popup)
                await popup.CloseAsync();
            return null;
        };
    }

    /// <summary>Queues the answer to the next alert, prompt or file picker: true/false, text, or a file path.</summary>
    protected void Answer(object? value) => _answers.Enqueue(_ => Task.FromResult(value));

    /// <summary>Queues what the user does on the next popup, which must be a TPopup.</summary>
    protected void Answer<TPopup>(Func<TPopup, Task> act) =>
        _answers.Enqueue(async screen => { await act((TPopup)screen.View!); return null; });

    protected Screen LastAlert => Screens.Last(s => s.Kind == "alert");

    /// <summary>Waits up to 5 s for what the app finishes on its own (a reload, a navigation) to be done.</summary>
    protected static async Task Until(Func<bool> done)
    {
        // Polls every 20 ms, at most 250 times. The final assert fails the test if the condition
        // never held.
        for (var waited = 0; !done() && waited < 5000; waited += 20)
            await Task.Delay(20);
        Assert.True(done());
    }

    /// <summary>A new install started through TrialActivationPage, as its user starts the trial.</summary>
    protected static async Task<AppShell> StartTrialAsync()
    {
        Host.Start();
        var page = (TrialActivationPage)Host.WindowPage!;
        page.FindByName<Entry>("ClubNameEntry").Text = "Riverside Badminton";
        page.FindByName<Entry>("EmailEntry").Text = "captain@riverside.example";
        await User.RaiseAsync(page, "StartFreeTrial_Clicked");
        return (AppShell)Host.WindowPage!;
    }

    public void Dispose()
    {
        User.Hook = null;
        Environment.SetEnvironmentVariable("PRIRETIX_DATA", null);
        // A folder still in use is left behind rather than failing the test.
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
