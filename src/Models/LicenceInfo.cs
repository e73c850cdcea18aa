/*
 * Plain licence data: licensed or trial flags, install, issue and optional expiry dates, and the
 * club, email, key and type it names.
 */
namespace PrireTix.Models;

public class LicenceInfo
{
    public bool IsLicenced { get; set; }
    public bool IsTrial { get; set; }
    public DateTime InstallDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string ClubName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string LicenceKey { get; set; } = string.Empty;
    public DateTime IssueDate { get; set; }
    public string LicenceType { get; set; } = string.Empty;
}
