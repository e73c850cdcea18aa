/*
 * Routes incoming app links by the path's extension. Paths ending in one of the recognised backup,
 * configuration or JSON extensions go to the games page view model for import. Anything else is
 * treated as a licence activation token. A successful activation replaces the first window's page
 * with the shell, while a rejected token or a thrown exception shows an alert on that window's
 * current page.
 */
using PrireTix.Services;
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix;

public partial class App : Application
{
	public App(IConfigurationService configurationService, IStorageService storageService,
		ILicenceService licenceService, IServiceProvider serviceProvider) : this(serviceProvider)
	{
		Resources.MergedDictionaries.Add(new AppStyles());
	}

	/// <summary>
	/// Handle deep links (backup import via custom file extension, JSON file, or JWT activation token).
	/// </summary>
	protected override void OnAppLinkRequestReceived(Uri uri)
	{
		base.OnAppLinkRequestReceived(uri);

		// Relative URIs have no AbsolutePath, so their original string is used. Lowercasing makes
		// the extension test case-insensitive, so "Backup.JSON" still matches ".json".
		string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
		string lower = path.ToLowerInvariant();

		if (lower.EndsWith(".courtzcsv")
			|| lower.EndsWith(".priretix")
			|| lower.EndsWith(".courtzbackup")
			|| lower.EndsWith(".courtzconfig")
			|| lower.EndsWith(".json"))
		{
			var vm = _serviceProvider.GetRequiredService<GamesPageViewModel>();
			// The import task is discarded rather than awaited, so the link handler returns at
			// once.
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
			var result = _licenceService.ActivateLicence(token);

			// Any result other than Success gets an alert, with an expiry-specific message only
			// for Expired.
			if (result == ILicenceService.LicenceActivationResult.Success)
			{
				// Activation successful - the window shows the app
				Application.Current!.Windows[0].Page = _serviceProvider.GetRequiredService<AppShell>();
			}
			else
			{
				await Application.Current!.Windows[0].Page!.DisplayAlertAsync(
					"Activation Failed",
					result == ILicenceService.LicenceActivationResult.Expired
						? "This licence has expired. Please purchase a new licence."
						: "Invalid activation token.",
					"OK");
			}
		}
		catch (Exception ex)
		{
			await Application.Current!.Windows[0].Page!.DisplayAlertAsync(
				"Activation Error",
				$"Failed to process activation: {ex.Message}",
				"OK");
		}
	}
}
