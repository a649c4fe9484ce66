namespace PelreNor.DataPortability;

/// <summary>
/// One weapon as a character sheet lists it: how the attack reads, and what
/// landing it does.
/// </summary>
/// <remarks>
/// A character sheet writes "+6" and "1d4+4" as separate entries, so the
/// attack bonus, the dice and the damage bonus are held apart rather than
/// joined into one string. The damage line is a single piece of text
/// ("1d12 +1 Slashing"), so it is split with <see cref="Srd52CharacterSheet.ParseDamage"/>
/// before anything downstream might reach for it as a number.
/// </remarks>
/// <param name="Name">The weapon's name.</param>
/// <param name="AttackBonus">Total attack bonus, proficiency and ability modifier already folded in.</param>
/// <param name="Dice">The dice expression alone (possibly empty), e.g. "1d12".</param>
/// <param name="DamageBonus">The flat damage bonus (possibly 0), e.g. the "+1" in "1d12 +1".</param>
/// <param name="DamageType">The damage type, e.g. "Slashing".</param>
/// <param name="Notes">The notes column of the weapon row.</param>
public readonly record struct SheetWeapon(
    string Name,
    int AttackBonus,
    string Dice,
    int DamageBonus,
    string DamageType,
    string? Notes);
