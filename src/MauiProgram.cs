/*
 * Composes the dependency injection container and returns the built app. It registers fonts,
 * platform defaults, the application services and the shell as singletons. Pages, popups and view
 * models are registered as transients.
 */
using CommunityToolkit.Maui;
using PrireTix.Services;
using PrireTix.ViewModels;
using PrireTix.Views;
using Plugin.Maui.Audio;

namespace PrireTix;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.ConfigureFonts(fonts =>
			{
				// The second argument is the alias styles and markup use to refer to each font
				// file.
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("MaterialSymbolsOutlined.ttf", "MaterialSymbols");
			});

		// Services
		builder.Services.AddSingleton<IFilePicker>(FilePicker.Default);
		builder.Services.AddSingleton<IShare>(Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default);
		builder.Services.AddSingleton<IAudioManager>(AudioManager.Current);
		builder.Services.AddSingleton<IStorageService, StorageService>();
		builder.Services.AddSingleton<IPlayerService, PlayerService>();
		builder.Services.AddSingleton<ISettingsService, SettingsService>();
		builder.Services.AddSingleton<IConfigurationService, ConfigurationService>();
		builder.Services.AddSingleton<ILicenceService, LicenceService>();

		// Shell
		builder.Services.AddSingleton<AppShell>();

		// Pages
		builder.Services.AddTransient<TrialActivationPage>();
		builder.Services.AddTransient<TrialExpiredPage>();
		builder.Services.AddTransient<AboutPopup>();
		// Transient view models are created anew on every resolve, for example each
		// GamesPageViewModel that App requests for a link import.
		builder.Services.AddTransient<PlayersPageViewModel>();
		builder.Services.AddTransient<PlayersPage>();
		builder.Services.AddTransient<SessionProfilesPageViewModel>();
		builder.Services.AddTransient<SessionProfilesPage>();
		builder.Services.AddTransient<GamesPageViewModel>();
		builder.Services.AddTransient<GamesPage>();

		return builder.Build();
	}
}
