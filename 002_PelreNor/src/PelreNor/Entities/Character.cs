/*
 * Extends Actor with class and level, hit point figures, ability and proficiency bonuses, the
 * critical threshold and speed, and the current weapon and spellcasting ability as plain strings.
 */
namespace PelreNor.Entities;

public class Character : Actor
{
    public string Class { get; set; } = string.Empty;
    public int Level { get; set; }
    public int HitDieSides { get; set; }
    public int MaxHitPointsAdjust { get; set; }
    public int TempHitPoints { get; set; }
    public int PrimaryAbilityBonus { get; set; }
    /// <summary>
    /// An integer id, the same key type as CharacterType.Id.
    /// </summary>
    public int CharacterTypeId { get; set; }
    public int ProficiencyBonusOverride { get; set; }
    public int CriticalOn { get; set; }
    public int Speed { get; set; }
    public string CurrentWeapon { get; set; } = string.Empty;
    public string SpellcastingAbility { get; set; } = string.Empty;
}
