/*
 * A weapon with a name, optional damage dice and stat block text. Alongside it is a record that
 * assigns a mastery to a weapon by name and may hold the matching WeaponMastery object.
 */
namespace PelreNor.Entities;

public class Weapon
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? DamageDice { get; set; }
    public string StatBlockText { get; set; } = string.Empty;
}

public class WeaponMasteryAssignment
{
    public Guid Id { get; set; }
    public string WeaponName { get; set; } = string.Empty;
    public string MasteryName { get; set; } = string.Empty;
    public WeaponMastery? Mastery { get; set; }
}
