/*
 * Prompts for a licence key and hands it to the licence service, which reports an activation
 * result. Success replaces the first window's page with the app shell from the service provider.
 * An expired result and every other result show different alerts and leave this page in place.
 */
using PrireTix.Services;
namespace PrireTix.Views;

public partial class TrialExpiredPage : ContentPage
{
	private readonly ILicenceService _licenceService;
	private readonly IServiceProvider _serviceProvider;

	public TrialExpiredPage(ILicenceService licenceService, IServiceProvider serviceProvider)
	{
		InitializeComponent();
		_licenceService = licenceService;
		_serviceProvider = serviceProvider;
	}

	private async void OnEnterLicenceKeyClicked(object? sender, EventArgs e)
	{
		string? licenceKey = await DisplayPromptAsync(
			"Activate Licence",
			"Enter your licence key:",
			"Activate",
			"Cancel");

		// Cancel returns null from the prompt, so cancelling and blank input both end here without
		// calling the service.
		if (string.IsNullOrWhiteSpace(licenceKey))		
			return;		

		var result = _licenceService.ActivateLicence(licenceKey);

		switch (result)
		{
			case ILicenceService.LicenceActivationResult.Success:
				{
					Application.Current!.Windows[0].Page =
						_serviceProvider.GetRequiredService<AppShell>();
					break;
				}

			case ILicenceService.LicenceActivationResult.Expired:
				{
					await DisplayAlertAsync(
						"Licence Expired",
						"This licence has expired. Please enter a current licence key.",
						"OK");
					break;
				}

			case ILicenceService.LicenceActivationResult.InvalidKey:
			case ILicenceService.LicenceActivationResult.InvalidFormat:
			default:
				{
					await DisplayAlertAsync(
						"Invalid Licence Key",
						"Please enter a valid PrireTix licence key.",
						"OK");
					break;
				}
		}
	}
}
