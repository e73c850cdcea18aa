/*
 * Distinguishes doubles from singles play and is the type of the settings service's Format
 * property.
 */
namespace PrireTix.Models.Enums;

public enum SessionFormat
{
    Doubles,
    Singles
}
