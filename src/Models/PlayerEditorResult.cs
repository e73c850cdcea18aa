/*
 * A player from the editor and where it should be saved.
 */
using PrireTix.Models.Enums;

namespace PrireTix.Models;

public class PlayerEditorResult
{
    public required Player Player { get; set; }
    public PlayerSaveMode SaveMode { get; set; }
}
