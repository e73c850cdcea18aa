namespace PrireTix.Models.Enums;

public enum Gender { Male, Female }

/// <summary>
/// Canonical status enum for court assignments.
/// </summary>
public enum Status
{
    Waiting,
    RestingNextRound,
    PlayingCarryOn,
    PlayingRestNextRound,
    PlayingFinished
}
