/*
 * A roster entry; each new instance gets a fresh random Guid unless one is assigned.
 */
using PrireTix.Models.Enums;

namespace PrireTix.Models;

public class Player
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Gender Gender { get; set; }
    public int SkillLevel { get; set; }
}
