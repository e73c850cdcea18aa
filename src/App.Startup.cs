/*
 * Sets up the app with a light theme and an initialised licence service, then chooses the first
 * window's page from the licence state.
 */
using PrireTix.Services;
using PrireTix.Views;
using Microsoft.Extensions.DependencyInjection;

namespace PrireTix;

public partial class App
{
    private readonly ILicenceService _licenceService;
    private readonly IServiceProvider _serviceProvider;

    public App(IServiceProvider serviceProvider)
    {
        InitializeComponent();

        UserAppTheme = AppTheme.Light;

        _serviceProvider = serviceProvider;
        _licenceService = serviceProvider.GetRequiredService<ILicenceService>();

        // Runs in the constructor, so it happens before CreateWindow queries the licence.
        _licenceService.Initialise();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {

        if (!_licenceService.IsActivated())
        {
            return new Window(_serviceProvider.GetRequiredService<TrialActivationPage>());
        }

        // Reached only when activated, so an unactivated install always gets the activation page
        // and never the expired page.
        if (!_licenceService.CanRun())
        {
            return new Window(_serviceProvider.GetRequiredService<TrialExpiredPage>());
        }

        return new Window(_serviceProvider.GetRequiredService<AppShell>());
    }
}
