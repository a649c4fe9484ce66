namespace PelreNor.Entities;

/// <summary>A weapon mastery property, such as Cleave or Topple.</summary>
public class WeaponMastery
{
    /// <summary>
    /// This type carries no sync fields, unlike Condition and Spell.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
