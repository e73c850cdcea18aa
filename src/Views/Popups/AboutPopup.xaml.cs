/*
 * Shows the current licence state in a popup and lets a trial user activate a key. The constructor
 * reads the licence info once from the injected service and sets every label from it, including a
 * warning when expiry is near or past. The tap handlers open the help and website pages or a
 * support email. The key handler prompts for a key, passes it to the service and closes the popup
 * only on success.
 */
using System.Globalization;
using CommunityToolkit.Maui.Views;
using PrireTix.Services;

namespace PrireTix.Views;

public partial class AboutPopup : Popup
{
	private readonly ILicenceService _licenceService;

	public AboutPopup(ILicenceService licenceService)
	{
		InitializeComponent();
		_licenceService = licenceService;

		// The labels are filled only here, so the popup shows the licence state as it was when it
		// was built.
		var info = _licenceService.GetLicenceInfo();

		ClubNameLabel.Text = info.ClubName;
		EmailLabel.Text = info.Email;
		EnterLicenceButton.IsVisible = info.IsTrial;
		StatusLabel.Text = info.IsLicenced ? "Licensed" : "Trial";
		// A null expiry date shows "Never" and also skips the whole warning block below.
		ExpiryLabel.Text = info.ExpiryDate
			?.ToString("dd MMM yyyy", CultureInfo.CurrentCulture) ?? "Never";
		IssueDateCaption.IsVisible = !info.IsTrial;
		IssueDateLabel.IsVisible = !info.IsTrial;
		if (!info.IsTrial)
		{
			IssueDateLabel.Text = info.IssueDate.ToString("dd MMM yyyy", CultureInfo.CurrentCulture);
		}

		LicenceTypeLabel.Text = info.IsTrial ? "Trial" : info.LicenceType;

		if (info.ExpiryDate is not null)
		{
			var days = _licenceService.DaysRemaining();
			// An expired licence takes priority over the countdown. Otherwise 30 days or fewer
			// gives a warning: 0 gives "today", 1 gives "tomorrow", and 12 gives "in 12 days".
			if (_licenceService.IsExpired(info))
			{
				ExpiryWarningLabel.IsVisible = true;
				ExpiryWarningLabel.Text = info.IsTrial
					? "Your trial has expired."
					: "Your licence has expired.";
			}
			else if (days <= 30)
			{
				ExpiryWarningLabel.IsVisible = true;
				ExpiryWarningLabel.Text = info.IsTrial
					? days switch
					{
						0 => "Your trial expires today.",
						1 => "Your trial expires tomorrow.",
						_ => $"Your trial expires in {days} days."
					}
					: days switch
					{
						0 => "Your licence expires today.",
						1 => "Your licence expires tomorrow.",
						_ => $"Your licence expires in {days} days."
					};
			}
		}

        VersionLabel.Text = $"Version {string.Join('.', AppInfo.Current.VersionString.Split('.').Take(3))}";
		WebsiteLabel.Text = "PrireTix Website";
	}

	private async void OnHelpTapped(object sender, TappedEventArgs e)
	{
		await Browser.Default.OpenAsync("https://www.clubapp.example/help");
	}

    private void OnCloseClicked(object? sender, EventArgs e)
    {
        CloseAsync();
    }

	private async void OnWebsiteTapped(object sender, TappedEventArgs e)
	{
		await Browser.Default.OpenAsync("https://www.clubapp.example");
	}

	private async void OnSupportTapped(object sender, TappedEventArgs e)
	{
		await Launcher.Default.OpenAsync("mailto:support@clubapp.example?subject=PrireTix%20Feedback");
	}

	private async void OnEnterLicenceKeyClicked(object? sender, EventArgs e)
	{
		var key = await Shell.Current.DisplayPromptAsync(
			"Activate Licence",
			"Enter your licence key:",
			initialValue: "",
			cancel: "Cancel",
			accept: "Activate");

		// A cancelled prompt, or a blank or whitespace-only entry, returns without calling the
		// service.
		if (string.IsNullOrWhiteSpace(key))
		{
			return;
		}

		// Only Success closes the popup. Expired and every other result show an alert and leave it
		// open, so the user can try again.
		switch (_licenceService.ActivateLicence(key))
		{
			case ILicenceService.LicenceActivationResult.Success:
				await CloseAsync();
				break;
			case ILicenceService.LicenceActivationResult.Expired:
				await Shell.Current.DisplayAlertAsync(
					"Licence Expired",
					"This licence has expired. Please enter a current licence key.",
					"OK");
				break;
			default:
				await Shell.Current.DisplayAlertAsync(
					"Invalid Licence Key",
					"Please enter a valid PrireTix licence key.",
					"OK");
				break;
		}
	}
}
