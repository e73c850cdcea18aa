/*
 * Groups the public website address, its display label and a help address as string constants.
 */
namespace PrireTix.Models;

public static class AppLinks
{
    public const string Website = "https://www.app.example";
    public const string WebsiteDisplay = "PrireTix Website";

    // Good external support/help target
    public const string Help = "https://www.app.example/help";
}
