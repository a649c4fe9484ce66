namespace PelreNor.DataPortability;

/// <summary>
/// One weapon row from the sheet's attacks table.
///
/// The damage line is a single piece of text ("1d12 +1 Slashing"), so it is split with
/// <see cref="Srd52CharacterSheet.ParseDamage"/> before anything downstream might reach
/// for it as a number.
/// </summary>
public readonly struct SheetWeapon(string name, int attackBonus, string dice, int bonus, string type, string notes)
{
    public string Name { get; init; } = name;

    /// <summary>Total attack bonus, proficiency and ability modifier already folded in.</summary>
    public int AttackBonus { get; init; } = attackBonus;

    /// <summary>The dice expression alone (possibly empty), e.g. "1d12".</summary>
    public string Dice { get; init; } = dice;

    /// <summary>The flat damage bonus (possibly 0), e.g. the "+1" in "1d12 +1".</summary>
    public int Bonus { get; init; } = bonus;

    /// <summary>The damage type, e.g. "Slashing".</summary>
    public string Type { get; init; } = type;

    /// <summary>The notes column of the weapon row.</summary>
    public string Notes { get; init; } = notes;
}
