/*
 * Holds a single constant help address for use elsewhere in the app.
 */
namespace PrireTix.Helpers;

public static class Links
{
    public const string Help = "https://app.example/help/";
}
