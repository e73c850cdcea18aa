/*
 * Starts a trial from the club name and email typed on this page, then swaps the window's root
 * page for the app shell. Input is trimmed and checked in order, stopping at the first problem
 * with an alert. The email check layers length, space, MailAddress round-trip, domain dot and
 * top-level domain length rules.
 */
using System.Net.Mail;
using PrireTix.Services;
namespace PrireTix.Views;

public partial class TrialActivationPage : ContentPage
{
	private readonly ILicenceService _licenceService;
	public TrialActivationPage(ILicenceService licenceService)
	{
		InitializeComponent();
        _licenceService = licenceService;
    }

	private async void StartFreeTrial_Clicked(Object sender, EventArgs e)
	{
		string clubName = ClubNameEntry.Text?.Trim() ?? string.Empty;
		string email = EmailEntry.Text?.Trim() ?? string.Empty;

		if (string.IsNullOrWhiteSpace(clubName))
		{
			await DisplayAlertAsync("Club Name",
				"Please enter your club name.", "OK");

			return;
		}

		if (string.IsNullOrWhiteSpace(email))
		{
			await DisplayAlertAsync(
				"Email",
				"Please enter your email address.",
				"OK");

			return;
		}

		if (!IsValidEmail(email))
		{
			await DisplayAlertAsync(
				"Invalid Email",
				"Please enter a valid email address.",
				"OK");

			return;
		}

		_licenceService.ActivateTrial(clubName, email);

		// The shell is resolved from the MAUI service container only after the trial is activated,
		// and it replaces the first window's page.
		var appShell = Application.Current!.Handler!.MauiContext!.Services
						.GetRequiredService<AppShell>();

		Application.Current!.Windows[0].Page = appShell;
	}

	private static bool IsValidEmail(string email)
	{
		if (string.IsNullOrWhiteSpace(email))		
			return false;		

		email = email.Trim();

		if (email.Length > 254)		
			return false;		

		// Reject whitespace
		if (email.Contains(' '))		
			return false;		

		try
		{
			// The constructor throws on malformed input, and the catch below turns that into
			// false.
			var addr = new MailAddress(email);

			// Ensure the parsed address exactly matches what was typed
			// prevents accepting weird semantics
			if (addr.Address != email)			
				return false;			

			// Must contain a dot in domain
			int at = email.LastIndexOf('@');

			if (at < 1)
				return false;

			string domain = email[(at + 1)..];

			if (!domain.Contains('.'))			
				return false;			

			// TLD sanity check
			var tld = domain.Substring(domain.LastIndexOf('.') + 1);

			if (tld.Length < 2)			
				return false;			

			return true;
		}
		catch
		{
			return false;
		}
	}
}
