using PrireTix.Services;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix;

public partial class App : Application
{
	readonly ILicenceService _licenceService;
	readonly IServiceProvider _serviceProvider;
	bool _initialized;

	public App(IConfigurationService configurationService, IStorageService storageService,
		ILicenceService licenceService, IServiceProvider serviceProvider)
	{
		InitializeComponent();
		_licenceService = licenceService;
		_serviceProvider = serviceProvider;
		Resources.MergedDictionaries.Add(new AppStyles());

		// Initialize configuration service with player service
		configurationService.Initialize(storageService.GetPlayerService());
	}

	protected override void OnStart()
	{
		base.OnStart();

		if (_initialized)
			return;

		_initialized = true;

		// Check licence status and navigate accordingly
		CheckLicenceAndNavigate();
	}

	async void CheckLicenceAndNavigate()
	{
		(bool isValid, string reason) = await _licenceService.ValidateLicenceAsync();

		if (isValid)
		{
			await Shell.Current.Navigation.PushAsync(new TabletLandscapeLock(_serviceProvider));
		}
		else
		{
			// Navigate to trial page (licence invalid, expired, or cancelled)
			await Shell.Current.Navigation.PushAsync(_serviceProvider.GetRequiredService<TrialActivationPage>());
		}
	}

	/// <summary>
	/// Handle deep links (backup import via custom file extension, JSON file, or JWT activation token).
	/// </summary>
	protected override void OnAppLinkRequestReceived(Uri uri)
	{
		base.OnAppLinkRequestReceived(uri);

		string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
		string lower = path.ToLowerInvariant();

		if (lower.EndsWith(".courtzcsv")
			|| lower.EndsWith(".priretix")
			|| lower.EndsWith(".courtzbackup")
			|| lower.EndsWith(".courtzconfig")
			|| lower.EndsWith(".json"))
		{
			var vm = _serviceProvider.GetRequiredService<GamesPageViewModel>();
			_ = vm.ImportAndNavigateAsync(uri);
		}
		else
		{
			// Assume it's an activation token
			_ = ProcessActivationToken(uri.ToString());
		}
	}

	async Task ProcessActivationToken(string token)
	{
		try
		{
			// Try to activate the licence
			(bool success, bool isExpired) = await _licenceService.ActivateTokenAsync(token);

			if (success)
			{
				// Activation successful - navigate to lock page (normal or expired mode)
				await Shell.Current.Navigation.PushAsync(
					new TabletLandscapeLock(_serviceProvider, isExpired));
			}
			else
			{
				await Shell.Current.DisplayAlertAsync(
					"Activation Failed",
					isExpired
						? "This licence has expired. Please purchase a new licence."
						: "Invalid activation token.",
					"OK");
			}
		}
		catch (Exception ex)
		{
			await Shell.Current.DisplayAlertAsync(
				"Activation Error",
				$"Failed to process activation: {ex.Message}",
				"OK");
		}
	}
}
