/*
 * Keeps licence state as one JSON object in app preferences and decides whether the app may run.
 * Every reader goes through GetLicenceInfo, which creates a 30-day trial record on first use, so a
 * record exists after any query. Activation decodes a Base64 package of licence JSON plus a
 * signature, verifies the signature through KeyService, and stores the decoded licence marked as
 * licensed.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PrireTix.Models;
using Microsoft.Maui.Storage;

namespace PrireTix.Services;

public class LicenceService : ILicenceService
{
    private const string LicenceInfoKey = "Licence.Info";
    private const int TrialLengthDays = 30;

    public void Initialise()
    {
        // Retrieve the licence details already known about
        LicenceInfo? licenceFound = LoadLicenceInfo();

        // If we have info then return
        if (licenceFound != null)
        {
            return;
        }

        //If nothing, start or continue with the trial
        var trialDetails = new LicenceInfo
        {
            IsLicenced = false,
            IsTrial = true,
            InstallDate = DateTime.UtcNow,
            ExpiryDate = DateTime.UtcNow.AddDays(TrialLengthDays)
        };

        SaveLicenceInfo(trialDetails);
    }

    /// <summary>
    /// Leaves trial flags and dates unchanged, and IsActivated reports true as soon as a non-blank
    /// email is stored.
    /// </summary>
    public void ActivateTrial(string clubName, string email)
    {
        LicenceInfo info = GetLicenceInfo();
        info.ClubName = clubName.Trim();
        info.Email = email.Trim();
        SaveLicenceInfo(info);
    }

    public bool IsActivated()
    {
        var info = GetLicenceInfo();

        return !string.IsNullOrWhiteSpace(info.Email);
    }

    private static LicenceInfo? LoadLicenceInfo()
    {
        string json = Preferences.Get(LicenceInfoKey, string.Empty);

        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        return JsonSerializer.Deserialize<LicenceInfo>(json);
    }

    public void SaveLicenceInfo(LicenceInfo licenceInfo)
    {
        string json = JsonSerializer.Serialize(licenceInfo);
        Preferences.Set(LicenceInfoKey, json);
    }

    /// <summary>
    /// Expiry is checked first, so an expired record cannot run even with its flags set; otherwise
    /// either flag is enough.
    /// </summary>
    public bool CanRun()
    {
        LicenceInfo info = GetLicenceInfo();

        if (IsExpired(info))
        {
            return false;
        }

        return info.IsLicenced || info.IsTrial;
    }

    public bool IsExpired(LicenceInfo licence)
    {
        if (!licence.ExpiryDate.HasValue)
            return false;

        // Compares UTC calendar dates, so the expiry day itself still counts as valid and the
        // record expires the day after.
        return licence.ExpiryDate.Value.Date < DateTime.UtcNow.Date;
    }

    public bool IsTrial()
    {
        var info = GetLicenceInfo();
        return info.IsTrial;
    }

    /// <summary>
    /// A null expiry means there is no end date and gives int.MaxValue. Otherwise the result is the
    /// whole UTC days left, never below zero; for example, expiry tomorrow gives 1 and expiry today
    /// gives 0.
    /// </summary>
    public int DaysRemaining()
    {
        var info = GetLicenceInfo();

        if (!info.ExpiryDate.HasValue)
        {
            return int.MaxValue;
        }

        int daysRemaining =
            (info.ExpiryDate.Value.Date - DateTime.UtcNow.Date).Days;

        return Math.Max(daysRemaining, 0);
    }

    /// <summary>
    /// Initialise writes a trial whenever nothing is stored, so the second load finds a record, and
    /// the null-forgiving return relies on that.
    /// </summary>
    public LicenceInfo GetLicenceInfo()
    {
        LicenceInfo? licenceInfo = LoadLicenceInfo();

        if (licenceInfo == null)
        {
            Initialise();
            licenceInfo = LoadLicenceInfo();
        }

        return licenceInfo!;
    }

    /// <summary>
    /// An already expired key is refused before anything is saved. On success the stored record is
    /// replaced by the licence from the key, so earlier club name and email survive only if the
    /// licence carries them.
    /// </summary>
    public ILicenceService.LicenceActivationResult ActivateLicence(string licenceKey)
    {
        LicenceInfo? licence = VerifyLicence(licenceKey);

        if (licence == null)
        {
            return ILicenceService.LicenceActivationResult.InvalidKey;
        }

        if (IsExpired(licence))
        {
            return ILicenceService.LicenceActivationResult.Expired;
        }

        licence.IsLicenced = true;
        licence.IsTrial = false;
        licence.LicenceKey = licenceKey.Trim();
        SaveLicenceInfo(licence);

        return ILicenceService.LicenceActivationResult.Success;
    }

    /// <summary>
    /// Expects Base64 of UTF-8 JSON for a package holding the licence JSON text and its signature,
    /// which covers that exact inner string. Bad Base64, bad JSON, a missing key file or a failed
    /// check all return null.
    /// </summary>
    public LicenceInfo? VerifyLicence(string licenceText)
    {

        try
        {
            var licencePackage = JsonSerializer.Deserialize<LicencePackage>(
                Encoding.UTF8.GetString(Convert.FromBase64String(licenceText)));

            if (licencePackage == null)
            {
                return null;
            }
            using var rsa = KeyService.LoadPublicKey();

            if (!KeyService.Verify(
                licencePackage.LicenceJson,
                licencePackage.Signature,
                rsa))
            {
                return null;
            }

            return JsonSerializer.Deserialize<LicenceInfo>(
                licencePackage.LicenceJson);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
