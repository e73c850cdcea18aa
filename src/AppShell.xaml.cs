/*
 * Builds the shell's "more" menu from the current page's own items plus shared entries. The shared
 * entries cover configuration import, configuration export or sharing, the user guide and an about
 * popup. The combined list is shown in a flyout popup. Exporting first asks the user to pick saved
 * profiles and a mode in a popup. It then hands that choice to the configuration service, and
 * cancelling the popup leaves everything untouched. Configuration and player services come in
 * through the constructor and are used only by these menu actions.
 */
using CommunityToolkit.Maui.Extensions;
using PrireTix.Controls;
using PrireTix.Models;
using PrireTix.Popups;
using PrireTix.Services;
using PrireTix.Views;

namespace PrireTix;

public partial class AppShell: Shell
{
    readonly IConfigurationService _configurationService;
    readonly IPlayerService _playerService;

    public AppShell(IConfigurationService configurationService
        , IPlayerService playerService)
    {
        InitializeComponent();
        _configurationService = configurationService;
        _playerService = playerService;
    }

    async void OnMoreClicked(object sender, EventArgs e)
    {
        // Get the current page's view model
        var currentPage = Current?.CurrentPage;
        // A page whose binding context does not implement IMoreMenuProvider gets no popup at all,
        // not even the common items.
        if (currentPage?.BindingContext is IMoreMenuProvider provider)
        {
            var menuItems = provider.GetMenuItems();
            // Add common menu items
            AddCommonMenuItems(menuItems);

            // Show the popup with the combined menu items
            var popup = new FlyoutMenuPopup(menuItems);
            await Current.CurrentPage.ShowPopupAsync(popup);
        }
    }

    void AddCommonMenuItems(List<MenuItemModel> menuItems)
    {
        // Add separator before common items if there are page-specific items
        if (menuItems.Count > 0)
        {
            menuItems.Add(new MenuItemModel
            {
                Icon = "",
                Text = "",
                IsSeparator = true,
                Action = () => Task.CompletedTask
            });
        }

        // Add common items (available on all pages)
        menuItems.Add(new MenuItemModel
        {
            Icon = "⬇",
            Text = "Import Configuration",
            Action = () => _configurationService.ImportConfigurationAsync()
        });

        // Windows and Mac Catalyst count as desktop, which labels the entry Export instead of
        // Share and is also passed to the profile popup.
        bool isDesktop = OperatingSystem.IsWindows() || OperatingSystem.IsMacCatalyst();
        menuItems.Add(new MenuItemModel
        {
            Icon = "⬆",
            Text = isDesktop ? "Export Configuration" : "Share Configuration",
            Action = () => ShareConfigurationAsync(isDesktop)
        });

        menuItems.Add(new MenuItemModel
        {
            Icon = "📖",
            Text = "User Guide",
            Action = OpenUserGuideAsync
        });

        menuItems.Add(new MenuItemModel
        {
            Icon = "ℹ️",
            Text = "About",
            Action = ShowAboutAsync
        });
    }

    async Task ShareConfigurationAsync( bool isDesktop)
    {
        // Show the configuration popup to select profiles
        var popup = new ShareConfigurationPopup(_playerService.SavedSessions, isDesktop);
        // The popup's Result is null when it is dismissed without a selection.
        var result = (await Current.ShowPopupAsync<ShareConfigurationResult>(popup)).Result;

        // If result is null, user cancelled
        if (result == null) return;

        // Export the configuration based on the selected mode
        await _configurationService.ExportOrShareConfigurationAsync(result.Mode, result.SelectedProfiles);
    }

    async Task OpenUserGuideAsync()
    {
        await Browser.Default.OpenAsync(
            "https://userguide.example/help/",
            BrowserLaunchMode.SystemPreferred);
    }

    async Task ShowAboutAsync()
    {
        // Show about popup
        var services = Handler!.MauiContext!.Services;
        var aboutPopup = services.GetRequiredService<AboutPopup>();
        await Current.ShowPopupAsync(aboutPopup);
    }

}
