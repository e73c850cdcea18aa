/*
 * Binds a Player's name, gender and skill for editing, writing straight into that Player.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrireTix.Models;
using PrireTix.Models.Enums;

namespace PrireTix.ViewModels;

public class EditablePlayerViewModel(Player player) : ObservableObject
{
    public Player Player { get; } = player;

    public string Name
    {
        get => Player.Name;
        // This SetProperty overload compares against the model's value and assigns through the
        // lambda, so this class keeps no backing field.
        set => SetProperty(Player.Name, value, Player, (p, v) => p.Name = v);
    }

    public Gender Gender
    {
        get => Player.Gender;
        set => SetProperty(Player.Gender, value, Player, (p, v) => p.Gender = v);
    }

    public int SkillLevel
    {
        get => Player.SkillLevel;
        set => SetProperty(Player.SkillLevel, value, Player, (p, v) => p.SkillLevel = v);
    }
}
