/*
 * Declares licence handling, covering initialisation, starting a trial, checks on whether the app
 * may run and on days left, reading and saving licence details, and activating or verifying a key.
 */
using PrireTix.Models;

namespace PrireTix.Services;

public interface ILicenceService
{
    bool IsActivated();
    void Initialise();
    void ActivateTrial(string clubName, string email);

    bool CanRun();
    bool IsTrial();
    int DaysRemaining();

    LicenceInfo GetLicenceInfo();
    void SaveLicenceInfo(LicenceInfo licenceInfo);
    bool IsExpired(LicenceInfo licence);

    LicenceActivationResult ActivateLicence(string licenceKey);
    LicenceInfo VerifyLicence(string licenceText);

    /// <summary>
    /// ActivateLicence returns one of these values to report whether a key was accepted or why it
    /// was refused.
    /// </summary>
    public enum LicenceActivationResult
    {
        Success,
        InvalidKey,
        Expired,
        InvalidFormat
    }
}
