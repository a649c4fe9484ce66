namespace PelreNor.Entities;

/// <summary>
/// On a spell roll's own EntityAbility, AbilityModifier is the scaling rule.
/// </summary>
public static class ScalingRule
{
    /// <summary>
    /// No scaling. These values are read as text from AbilityModifier, so keep them stable.
    /// </summary>
    public const string None = "None";

    /// <summary>Scales by the spell's slot level.</summary>
    public const string SlotLevel = "SlotLevel";

    /// <summary>Scales by the caster's character level.</summary>
    public const string CharacterLevel = "CharacterLevel";
}
