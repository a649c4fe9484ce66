namespace PelreNor.Entities;

/// <summary>The SRD skills and the ability that governs each.</summary>
public static class Skill
{
    /// <summary>
    /// Each name here must match a case in GoverningAbility exactly, capitals included, or it falls
    /// through to the default arm and comes back unchanged.
    /// </summary>
    public static readonly string[] All =
    {
        "Acrobatics", "Animal Handling", "Arcana", "Athletics", "Deception", "History",
        "Insight", "Intimidation", "Investigation", "Medicine", "Nature", "Perception",
        "Performance", "Persuasion", "Religion", "Sleight of Hand", "Stealth", "Survival",
    };

    /// <summary>The ability code ("Str" to "Cha") that governs a skill; any other name (a tool) is
    /// returned as it is, like <see cref="Ability.Name"/> does.</summary>
    public static string GoverningAbility(string skill) => skill switch
    {
        "Athletics" => Ability.Strength,
        "Acrobatics" or "Sleight of Hand" or "Stealth" => Ability.Dexterity,
        "Arcana" or "History" or "Investigation" or "Nature" or "Religion" => Ability.Intelligence,
        "Animal Handling" or "Insight" or "Medicine" or "Perception" or "Survival" => Ability.Wisdom,
        "Deception" or "Intimidation" or "Performance" or "Persuasion" => Ability.Charisma,
        _ => skill,
    };
}
