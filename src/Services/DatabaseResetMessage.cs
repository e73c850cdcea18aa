/*
 * Empty class with no members, so only its type distinguishes instances.
 */
namespace PrireTix.Services;

public sealed class DatabaseResetMessage
{
}
