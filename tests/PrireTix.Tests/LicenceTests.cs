/*
 * Drives the app through its licence flows and also checks the licence service directly. Most
 * tests start a trial with StartTrialAsync, change the stored LicenceInfo with SaveLicenceInfo,
 * then call Host.Start so the app picks its first page from that record. Popups and prompts are
 * handled by giving Answer before the action that shows them. Results are read back from the
 * window page, LastAlert and the service. The last tests call LicenceService and KeyService
 * without the app. ForeignKey builds a well-formed key that the app refuses, because a throwaway
 * RSA key signed it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MauiStandIn;
using PrireTix.Controls;
using PrireTix.Here;
using PrireTix.Models;
using PrireTix.Services;
using PrireTix.Views;

namespace PrireTix.Tests;

public class LicenceTests : AppTest
{
    /// <summary>
    /// Resolved anew on every access, so it follows whatever Application.Current is at that moment,
    /// including after Host.Start.
    /// </summary>
    static ILicenceService Licence => Application.Current!.Handler!.MauiContext!.Services.GetRequiredService<ILicenceService>();

    [Fact]
    public async Task TrialStartsAndTheNextStartGoesStraightToAppShell()
    {
        await StartTrialAsync();

        // Starting again after the trial was saved checks that the stored record, not the
        // activation page, decides the first page.
        Host.Start();

        Assert.IsType<AppShell>(Host.WindowPage);
        var info = Licence.GetLicenceInfo();
        Assert.Equal(("Riverside Badminton", "captain@riverside.example", true), (info.ClubName, info.Email, info.IsTrial));
        Assert.Equal(30, Licence.DaysRemaining());
    }

    [Fact]
    public async Task ExpiredTrialShowsTrialExpiredPageAndRefusesAKey()
    {
        await StartTrialAsync();
        var info = Licence.GetLicenceInfo();
        // One day in the past makes the trial expired; saving it before Host.Start lets the
        // start-up check see it.
        info.ExpiryDate = DateTime.UtcNow.AddDays(-1);
        Licence.SaveLicenceInfo(info);
        Host.Start();
        var page = Assert.IsType<TrialExpiredPage>(Host.WindowPage);

        // No Answer has been given yet, so this first click must end without any alert.
        await User.RaiseAsync(page, "OnEnterLicenceKeyClicked");
        Assert.DoesNotContain(Screens, s => s.Kind == "alert");

        // The second click gets a key signed by a foreign RSA key; it is refused, the page stays
        // and the app still cannot run.
        Answer(ForeignKey());
        await User.RaiseAsync(page, "OnEnterLicenceKeyClicked");

        Assert.Equal("Invalid Licence Key", LastAlert.Title);
        Assert.Same(page, Host.WindowPage);
        Assert.False(Licence.CanRun());
    }

    [Fact]
    public async Task AboutShowsTheTrialAndItsExpiryWarning()
    {
        var shell = await StartTrialAsync();
        var info = Licence.GetLicenceInfo();
        // Five days ahead is expected to appear as 'Your trial expires in 5 days.' on the About
        // popup.
        info.ExpiryDate = DateTime.UtcNow.AddDays(5);
        Licence.SaveLicenceInfo(info);
        AboutPopup? about = null;
        Task? aboutChosen = null;
        Answer<FlyoutMenuPopup>(p =>
        {
            // The flyout popup's handler finds the About entry among the MenuList items and raises
            // MenuItemTapped on the popup's content with it.
            var items = (List<MenuItemModel>)p.Content!.FindByName<CollectionView>("MenuList").ItemsSource!;
            // The task is kept because the About popup opens inside this tap; awaiting it after
            // OnMoreClicked makes sure AboutPopup was answered before its labels are read.
            return aboutChosen = User.RaiseAsync(p.Content, "MenuItemTapped", items.Single(i => i.Text == "About"));
        });
        Answer<AboutPopup>(p => { about = p; return User.RaiseAsync(p, "OnCloseClicked"); });

        await User.RaiseAsync(shell, "OnMoreClicked");
        await aboutChosen!;

        Assert.NotNull(about);
        string Text(string label) => about.FindByName<Label>(label).Text;
        Assert.Equal("Riverside Badminton", Text("ClubNameLabel"));
        Assert.Equal("captain@riverside.example", Text("EmailLabel"));
        Assert.Equal("Trial", Text("StatusLabel"));
        Assert.Equal("Your trial expires in 5 days.", Text("ExpiryWarningLabel"));
        Assert.True(about.FindByName<Button>("EnterLicenceButton").IsVisible);
    }

    [Fact]
    public async Task ActivationLinkWithAForeignKeyIsRefused()
    {
        var shell = await StartTrialAsync();

        Host.OpenLink(new Uri(ForeignKey(), UriKind.Relative));
        // OpenLink is not awaited, so the loop polls the recorded screens for an alert every 100
        // ms, up to 50 times (about 5 seconds), before asserting.
        for (int i = 0; i < 50 && !Screens.Any(s => s.Kind == "alert"); i++)
            await Task.Delay(100);

        Assert.Equal(("Activation Failed", "Invalid activation token."), (LastAlert.Title, LastAlert.Message));
        Assert.Same(shell, Host.WindowPage);
        Assert.False(Licence.GetLicenceInfo().IsLicenced);
    }

    public static TheoryData<string, string, string> Refused => new()
    {
        { "", "captain@riverside.example", "Club Name" },
        { "Riverside", "", "Email" },
        { "Riverside", new string('a', 250) + "@b.de", "Invalid Email" },
        { "Riverside", "a b@c.de", "Invalid Email" },
        { "Riverside", "a.b.de", "Invalid Email" },
        { "Riverside", "Ann<a@b.de>", "Invalid Email" },
        { "Riverside", "a@b", "Invalid Email" },
        { "Riverside", "a@b.c", "Invalid Email" },
    };

    [Theory]
    [MemberData(nameof(Refused))]
    public async Task StartTrialRefusesAMissingOrInvalidEntry(string club, string email, string alert)
    {
        Host.Start();
        var page = (TrialActivationPage)Host.WindowPage!;
        page.FindByName<Entry>("ClubNameEntry").Text = club;
        page.FindByName<Entry>("EmailEntry").Text = email;

        await User.RaiseAsync(page, "StartFreeTrial_Clicked");

        Assert.Equal(alert, LastAlert.Title);
        Assert.Same(page, Host.WindowPage);
        Assert.False(Licence.IsActivated());
    }

    [Theory]
    [InlineData(null, false, false, false, int.MaxValue)]
    [InlineData(-1, true, false, false, 0)]
    [InlineData(0, true, false, true, 0)]
    [InlineData(5, false, false, false, 5)]
    public void LicenceRecordDecidesExpiryDaysLeftAndRunning(int? days, bool trial, bool licensed, bool canRun, int left)
    {
        var licence = new LicenceService();
        // A null days leaves ExpiryDate unset; any number sets it that many days from now.
        var info = new LicenceInfo { IsTrial = trial, IsLicenced = licensed, ExpiryDate = days is int d ? DateTime.UtcNow.AddDays(d) : null };
        licence.SaveLicenceInfo(info);

        // For null days, days < 0 is false because a lifted comparison with null yields false, so
        // that record is expected not to be expired; the 0 row sets expiry to now, which is not
        // expired, leaves 0 days and still runs as a trial.
        Assert.Equal(days < 0, licence.IsExpired(info));
        // With no expiry date the expected days left is int.MaxValue.
        Assert.Equal(left, licence.DaysRemaining());
        Assert.Equal(canRun, licence.CanRun());
    }

    [Fact]
    public void KeyServiceAcceptsOnlyTheTextItsKeySigned()
    {
        // The public half is written as PEM into the test's data folder so that LoadPublicKey is
        // exercised through a file.
        using var rsa = RSA.Create(2048);
        const string text = "{\"Email\":\"captain@riverside.example\"}";
        string pem = Path.Combine(DataFolder, "test.pem");
        File.WriteAllText(pem, rsa.ExportSubjectPublicKeyInfoPem());
        using var publicKey = KeyService.LoadPublicKey(pem);

        Assert.True(KeyService.Verify(text, Sign(rsa, text), publicKey));
        // A signature over the original text must fail once a single word of the text changes.
        Assert.False(KeyService.Verify(text.Replace("captain", "anyone"), Sign(rsa, text), publicKey));
    }

    static string Sign(RSA rsa, string text) =>
        Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    /// <summary>A well-formed licence key, signed by a key made here rather than the maker's.</summary>
    static string ForeignKey()
    {
        using var rsa = RSA.Create(2048);
        // The payload is a licensed record valid for a year, so only its signature can make it
        // fail.
        string json = JsonSerializer.Serialize(new LicenceInfo { IsLicenced = true, ExpiryDate = DateTime.UtcNow.AddYears(1) });
        var package = new LicencePackage { LicenceJson = json, Signature = Sign(rsa, json) };
        // The key is the base64 of the UTF-8 JSON of a LicencePackage holding the licence JSON and
        // its signature.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(package)));
    }
}
