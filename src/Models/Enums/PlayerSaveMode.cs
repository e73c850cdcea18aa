/*
 * Names four modes that describe how a player is saved.
 */
namespace PrireTix.Models.Enums;
public enum PlayerSaveMode
{
    Guest,
    MasterRoster,
    SessionProfile,
    ExistingOnly
}
