/*
 * Builds the tagged expression text for one roll part and computes its numeric bonuses from the
 * character's stat block. Resolve picks the form by Kind. Attacks and "Make" saves become an
 * attack pipeline around a computed bonus, Wrap parts pass through raw, other saves resolve to
 * nothing, and every other kind goes through BuildDamage with spell scaling applied.
 */
using System.Globalization;
using PelreNor.Entities;

namespace PelreNor.Rolling;

public static class RollPartPreview
{
    public static string BuildDamage(GameAccountantDbContext db, Character character, RollPart part,
        bool isCritical, int scaleSteps = 0)
    {
        string label = string.IsNullOrWhiteSpace(part.Label) ? "Part" : part.Label;
        // Scaling is applied first, so dice added by scaling are also doubled on a DoubleDice
        // critical.
        string expression = SpellScaling.Grow(part.Expression?.Trim() ?? string.Empty,
            part.ScaleExpression, scaleSteps);

        if (expression.Length > 0)
        {
            if (isCritical && part.CritRule == "DoubleDice")
                expression = RollExpression.ScaleDice(expression, 2);

            expression += " " + RollExpression.Tag(label);
        }

        // On a critical, the Extra rule appends a separate expression with its own "Crit" tag,
        // instead of doubling dice.
        if (isCritical && part.CritRule == "Extra" && !string.IsNullOrWhiteSpace(part.CriticalExpression))
        {
            string extra = part.CriticalExpression.Trim() + " " + RollExpression.Tag(label + " Crit");
            expression = expression.Length == 0 ? extra : expression + " + " + extra;
        }

        // For example, FlatBonus 2 plus an ability modifier of 3, with 2 scale steps at
        // ScaleFlatBonus 1, gives 7. The result is "... + 7 [Fire_Bonus]", and a negative bonus
        // such as -4 is written "- 4".
        int bonus = Bonus(db, character, part) + scaleSteps * part.ScaleFlatBonus;
        if (bonus == 0)
            return expression;

        string operand = bonus < 0 ? "- " + (-bonus).ToString(CultureInfo.InvariantCulture)
            : "+ " + bonus.ToString(CultureInfo.InvariantCulture);

        // With no dice, the bonus alone becomes the expression, tagged with the plain label.
        return expression.Length == 0
            ? bonus.ToString(CultureInfo.InvariantCulture) + " " + RollExpression.Tag(label)
            : $"{expression} {operand} {RollExpression.Tag(label + " Bonus")}";
    }

    public static int Bonus(GameAccountantDbContext db, Character character, RollPart part)
    {
        int result = part.FlatBonus;

        // A skill short-circuits the calculation: only FlatBonus and the skill bonus count, and
        // the ability, spellcasting and proficiency flags are ignored.
        if (!string.IsNullOrWhiteSpace(part.Skill))
            return result + StatBlock.SkillBonus(db, character, part.Skill);

        if (part.AddAbilityModifier && !string.IsNullOrWhiteSpace(part.Ability))
            result += StatBlock.Modifier(db, character, part.Ability);

        if (part.UsesSpellcastingAbilityModifier)
        {
            string? ability = StatBlock.SpellcastingAbility(character);
            // A character with no spellcasting ability gains nothing from this flag.
            if (ability is not null)
                result += StatBlock.Modifier(db, character, ability);
        }

        if (part.AddProficiency)
            result += StatBlock.ProficiencyBonus(character);

        return result;
    }

    public static int AttackBonus(GameAccountantDbContext db, Character character, RollPart part)
    {
        // A spell attack replaces the whole Bonus calculation, and only FlatBonus is added to the
        // spell attack bonus.
        if (!part.UsesSpellAttack)
            return Bonus(db, character, part);

        return StatBlock.SpellAttackBonus(db, character) + part.FlatBonus;
    }

    public static string Resolve(GameAccountantDbContext db, Character character, RollPart part,
        bool isCritical = false, int slotSteps = 0)
    {
        // An attack uses the character's own critical threshold, while a "Make" save passes a
        // fixed 20. For all other kinds, slotSteps is turned into scaling steps before BuildDamage
        // runs.
        return part.Kind switch
        {
            "Attack" => AttackPipeline.Build(AttackBonus(db, character, part), false, false,
                StatBlock.CriticalOn(character)),
            "Wrap" => part.Expression?.Trim() ?? string.Empty,
            "Save" when part.SaveMode == "Make" =>
                AttackPipeline.Build(StatBlock.SaveBonus(db, character, part.SaveAbility ?? "Dex") +
                                     part.FlatBonus, false, false, 20),
            "Save" => string.Empty,
            _ => BuildDamage(db, character, part, isCritical, SpellScaling.StepsFor(part, character.Level, slotSteps))
        };
    }
}
