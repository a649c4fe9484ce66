using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>
/// How a character's attribute values become the game's modifiers and DCs: ability scores and modifiers,
/// proficiency bonus, critical threshold.
/// </summary>
/// <remarks>
/// The ability read here is the character's CharacterAttribute row for the campaign attribute
/// (<see cref="CharacterStatsKit"/> resolves the attribute). A missing row, or anything non-positive -- the
/// empty <c>0</c> every row seeds with -- reads as 10 (+0). A zero truly written down is therefore
/// unreachable.
/// </remarks>
public static class StatBlock
{
    // The score a missing or non-positive attribute value reads as.
    private const int DefaultScore = 10;

    /// <summary>A campaign attribute's ability score: the character's positive value, else 10.</summary>
    public static int Score(GameAccountantDbContext db, Character character, string ability)
    {
        // Every call queries the database. SaveBonus and SkillBonus look the same row up more than
        // once.
        var composed = Row(db, character, ability)?.Value;
        return composed is > 0 ? composed.Value : DefaultScore;
    }

    /// <summary>The character's composed attribute row for a named campaign attribute, if the rows exist.</summary>
    private static CharacterAttribute? Row(GameAccountantDbContext db, Character character, string ability)
    {
        // With no campaign attribute by that name, the row lookup is skipped and Score falls back
        // to 10.
        var attribute = CharacterStatsKit.Attribute(db, character, ability);
        // FirstOrDefault takes one row if several exist for the same character and attribute.
        return attribute == null
            ? null
            : db.CharacterAttributes.FirstOrDefault(a =>
                a.CharacterId == character.Id && a.AttributeId == attribute.Id);
    }

    /// <summary>Score − 10, halved, rounded down ((10 − 10) / 2 ⇒ 0).</summary>
    public static int Modifier(GameAccountantDbContext db, Character character, string ability) =>
        (int)Math.Floor((Score(db, character, ability) - DefaultScore) / 2.0);

    /// <summary>ProfBonus: <c>2 + ⌊(level − 1) / 4⌋</c>, unless the character has a non-zero override.</summary>
    public static int ProficiencyBonus(Character character)
    {
        // An override of 0 means none, so a bonus of exactly 0 cannot be forced. Negative
        // overrides are returned as they are.
        if (character.ProficiencyBonusOverride == 0)
        {
            // Level is clamped to at least 1. Level 0 or below gives 2, level 5 gives 2 + 1 = 3,
            // and level 17 gives 2 + 4 = 6.
            return 2 + (Math.Max(character.Level, 1) - 1) / 4;
        }

        return character.ProficiencyBonusOverride;
    }

    /// <summary>The d20 natural result at which an attack is a critical; anything outside the legal 2–20 range reads as 20.</summary>
    public static int CriticalOn(Character character) =>
        character.CriticalOn is < 2 or > 20 ? 20 : character.CriticalOn;

    /// <summary>Whether the named ability's saving throw is proficient.</summary>
    public static bool IsSaveProficient(GameAccountantDbContext db, Character character, string ability) =>
        Row(db, character, ability)?.IsSaveProficient == true;

    /// <summary>Modifier, plus ProfBonus when the save is proficient.</summary>
    public static int SaveBonus(GameAccountantDbContext db, Character character, string ability) =>
        Modifier(db, character, ability) + (IsSaveProficient(db, character, ability) ? ProficiencyBonus(character) : 0);

    /// <summary>Whether a character has this skill or tool at all (false when there is no row).</summary>
    public static bool IsSkillProficient(GameAccountantDbContext db, Character character, string skill) =>
        SkillRow(db, character, skill)?.IsProficient == true;

    /// <summary>Whether a character has this skill or tool at expertise.</summary>
    public static bool IsSkillExpert(GameAccountantDbContext db, Character character, string skill) =>
        SkillRow(db, character, skill)?.HasExpertise == true;

    /// <summary>
    /// Governing ability + ProfBonus per proficiency + ProfBonus per expertise.
    /// Expertise doubles proficiency.
    /// </summary>
    public static int SkillBonus(GameAccountantDbContext db, Character character, string skill)
    {
        // A missing skill row still yields the governing ability's modifier. Only the proficiency
        // terms drop out.
        var row = SkillRow(db, character, skill);
        // Modifier floors rather than truncating, so a score of 9 gives −1 (−0.5 floored), not 0.
        var bonus = Modifier(db, character, Skill.GoverningAbility(skill));
        var proficiency = ProficiencyBonus(character);
        // Expertise adds its own ProfBonus even when IsProficient is false. With ProfBonus 3 and
        // modifier +2, proficient plus expert gives 2 + 3 + 3 = 8.
        return bonus + (row?.IsProficient == true ? proficiency : 0) + (row?.HasExpertise == true ? proficiency : 0);
    }

    /// <summary>The character's skill-or-tool row, if it has been seeded.</summary>
    private static CharacterSkill? SkillRow(GameAccountantDbContext db, Character character, string skill) =>
        db.CharacterSkills.FirstOrDefault(s => s.CharacterId == character.Id && s.Name == skill);

    /// <summary>
    /// The character's spellcasting ability as a campaign attribute name, or null when it has none.
    /// </summary>
    public static string? SpellcastingAbility(Character character) =>
        !string.IsNullOrWhiteSpace(character.SpellcastingAbility) ? character.SpellcastingAbility.Trim() : null;

    /// <summary>Proficiency + the spellcasting ability's modifier; 0 when the character casts as nothing.</summary>
    public static int SpellAttackBonus(GameAccountantDbContext db, Character character)
    {
        // The name comes back trimmed, so surrounding spaces in the stored value don't defeat the
        // attribute lookup.
        var ability = SpellcastingAbility(character);
        // Example: level 5 (ProfBonus 3) with a 16 in the ability gives 3 + 3 = +6.
        return ability == null ? 0 : ProficiencyBonus(character) + Modifier(db, character, ability);
    }

    /// <summary>8 + proficiency + the spellcasting ability's modifier; 0 when the character casts as nothing.</summary>
    public static int SpellSaveDc(GameAccountantDbContext db, Character character)
    {
        var ability = SpellcastingAbility(character);
        // The same inputs give 8 + 3 + 3 = 14.
        return ability == null ? 0 : 8 + ProficiencyBonus(character) + Modifier(db, character, ability);
    }

    /// <summary>Signed decimal: "+2" and "-1"; zero reads "+0", negative values keep their sign.</summary>
    public static string Signed(int value) => value >= 0 ? $"+{value}" : value.ToString();
}

/// <summary>Scenario inputs for measurements evaluated from a character context.</summary>
public sealed partial record TestScenario(
    bool? Hit = null,
    bool? Critical = null,
    bool? SaveSucceeded = null);
