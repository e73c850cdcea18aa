namespace PrireTix.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication {
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App() {
        this.InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() {
        return MauiProgram.CreateMauiApp();
    }

    /// <summary>
    /// A file or link opened with the app comes as the first command-line argument after the program's own path.
    /// </summary>
    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args) {
        // Runs first so the MAUI application and its window exist before a link is forwarded to
        // it.
        base.OnLaunched(args);

        var commandLineArgs = Environment.GetCommandLineArgs();
        if (commandLineArgs.Length > 1) {
            // RelativeOrAbsolute accepts a bare path as well as a full URI. Nothing is sent if
            // there is no current MAUI application.
            Microsoft.Maui.Controls.Application.Current?.SendOnAppLinkRequestReceived(new Uri(commandLineArgs[1], UriKind.RelativeOrAbsolute));
        }
    }
}
