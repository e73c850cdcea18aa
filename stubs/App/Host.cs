// The host's part of running PrireTix here, on the MAUI stand-in: what the platform does on a real device
// (start the app MauiProgram builds, open its window, start it; a tap on a Shell tab; a link handed to the app).
// Program and the tests both start the app through it.
using MauiStandIn;

namespace PrireTix.Here;

public static class Host
{
    /// <summary>MauiProgram.CreateMauiApp(), the App from its services, the App's window (CreateWindow), OnStart.</summary>
    public static App Start()
    {
        HostPart.ShellTabs = [typeof(Views.GamesPage), typeof(Views.SessionProfilesPage), typeof(Views.PlayersPage)]; // AppShell.xaml's TabBar
        var mauiApp = MauiProgram.CreateMauiApp();
        var app = mauiApp.Services.GetRequiredService<App>();
        Application.Current = app;
        HostPart.OpenWindow(app);
        HostPart.Start(app);
        return app;
    }

    /// <summary>The page the (first) window shows now.</summary>
    public static Page? WindowPage => Application.Current?.Windows.FirstOrDefault()?.Page;

    /// <summary>What a tap on AppShell's tab does: the page, made from the app's services, becomes Shell.Current.CurrentPage.</summary>
    public static TPage ShowTab<TPage>() where TPage : Page
        => HostPart.ShowTab<TPage>(Shell.Current ?? throw new InvalidOperationException("The window shows no Shell: there is no tab to tap."));

    /// <summary>The OS handing the app a link or file.</summary>
    public static void OpenLink(Uri uri) => Application.Current!.SendOnAppLinkRequestReceived(uri);
}
