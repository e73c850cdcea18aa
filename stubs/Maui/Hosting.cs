// Stand-in for Microsoft.Maui.Hosting and Microsoft.Maui.Controls.Hosting (MAUI 10): the app builder on the real
// Microsoft.Extensions.DependencyInjection container. Build() makes the app's service provider, which every
// element's Handler.MauiContext.Services then gives. MauiStandIn.HostPart is the platform's part of starting an
// app (create its window, start it, show a tab), which the host here (stubs/App/Host.cs) calls.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        internal static IElementHandler? SharedHandler;

        MauiApp(IServiceProvider services) => Services = services;

        public IServiceProvider Services { get; }

        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

        internal static MauiApp Create(IServiceCollection services)
        {
            var app = new MauiApp(services.BuildServiceProvider());
            SharedHandler = new AppHandler(app.Services);
            return app;
        }

        sealed class AppHandler(IServiceProvider services) : IElementHandler, IMauiContext
        {
            public IMauiContext? MauiContext => this;
            public IServiceProvider Services { get; } = services;
        }
    }

    public sealed class MauiAppBuilder
    {
        internal MauiAppBuilder() { }

        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiApp Build() => MauiApp.Create(Services);
    }

    public interface IFontCollection { }

    public static class FontCollectionExtensions
    {
        public static IFontCollection AddFont(this IFontCollection fontCollection, string filename, string? alias = null) => fontCollection;
    }

    public static class FontsMauiAppBuilderExtensions
    {
        sealed class Fonts : IFontCollection { }

        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection>? configureDelegate)
        {
            configureDelegate?.Invoke(new Fonts());
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<TApp>();
            return builder;
        }
    }
}

namespace MauiStandIn
{
    /// <summary>The platform's part of running an app, for the host here.</summary>
    public static class HostPart
    {
        /// <summary>Creates the app's window (its CreateWindow) and opens it: it joins Application.Windows.</summary>
        public static Window OpenWindow(Application app) => app.OpenWindow();

        /// <summary>Starts the app (its OnStart).</summary>
        public static void Start(Application app) => app.Start();

        /// <summary>The Shell's tabs, one page type each, as its XAML's TabBar declares them (the XAML step builds
        /// no Shell structure).</summary>
        public static Type[] ShellTabs { get; set; } = [];

        /// <summary>What a tap on the Shell's tab of TPage does: that tab's page (made once, from the app's services)
        /// is shown, with its own (empty) pushed stack.</summary>
        public static TPage ShowTab<TPage>(Shell shell) where TPage : Page
        {
            var tabs = shell.CurrentItem;
            var section = tabs.Items.FirstOrDefault(s => s.PageType == typeof(TPage));
            if (section is null) tabs.Items.Add(section = new ShellSection { PageType = typeof(TPage) });
            tabs.CurrentItem = section;
            return (TPage)section.Page!;
        }

        internal static void ShowTab(Shell shell, Page page)
        {
            var nav = (StandInNavigation)shell.Navigation;
            nav.Pushed.Clear();
            page.Nav = nav;
            shell.TabPage = page;
        }
    }
}
