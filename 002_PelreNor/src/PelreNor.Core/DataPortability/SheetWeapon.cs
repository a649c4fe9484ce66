namespace PelreNor.DataPortability;

/// <summary>
/// One weapon as a character sheet lists it: how the attack reads, and what
/// landing it does.
/// </summary>
/// <remarks>
/// A character sheet writes "+6" and "1d4+4" as separate entries, so the
/// attack bonus, the dice and the damage bonus are held apart rather than
/// joined into one string.
/// </remarks>
public readonly record struct SheetWeapon(
    string Name,
    int AttackBonus,
    string Dice,
    int DamageBonus,
    string DamageType,
    string? Notes);
