/*
 * A licence held as JSON text together with its signature string.
 */
namespace PrireTix.Models;

public class LicencePackage
{
    public string LicenceJson { get; set; } = string.Empty;
    public string Signature { get; set; } = string.Empty;
}
