/*
 * Turns a finished roll plan into three Markdown texts (a player-facing narrative, a detail log of
 * the raw rolls, and a short summary) and returns them with the definition's label. Format walks
 * the plan's parts in order and sends each applied part to a helper chosen by its Kind. Every
 * helper appends to the same two builders and summary list, so the output follows part order.
 * Combined runs after the loop, so the pooled roll, when there is one, is always reported last.
 * Lines end in two spaces, which Markdown reads as a hard line break.
 */
using System.Text;
using PelreNor.Entities;

namespace PelreNor.Rolling;

public static class OutcomeFormatter
{
    public static ActionOutcome Format(RollPlanResult plan)
    {
        StringBuilder narrative = new();
        StringBuilder detail = new();
        List<string> summary = new();

        narrative.AppendLine($"{plan.Character.Name} uses **{plan.Definition.Label}**.  ");
        if (!string.IsNullOrWhiteSpace(plan.Definition.Description))
            narrative.AppendLine($"{plan.Definition.Description}  ");

        // The word "Restores" or "Damage" is used only as the heading of the combined roll, so a
        // healing definition reads "Restores: 9 HP" instead of "Damage: 9 HP".
        string total = plan.Definition.Restores ? "Restores" : "Damage";

        foreach (PartResult result in plan.Parts)
        {
            // A part whose Applied flag is false leaves no trace in any of the three outputs.
            if (!result.Applied)
                continue;

            switch (result.Part.Kind)
            {
                case "Attack":
                    Attack(result, narrative, detail, summary);
                    break;
                case "Damage":
                    Damage(result, narrative, detail, summary);
                    break;
                case "Wrap":
                    Wrap(result, detail);
                    break;
                case "Save":
                    Save(result, narrative, detail, summary);
                    break;
                // Any Kind other than the four named ones is reported as a generic effect.
                default:
                    Effect(result, narrative, detail, summary);
                    break;
            }
        }

        Combined(plan, total, narrative, detail, summary);
        // The summary entries are joined with a Markdown hard break, so each figure sits on its
        // own line. Only the narrative is trimmed of its trailing break.
        return new ActionOutcome(
            narrative.ToString().TrimEnd(),
            string.Join("  \n", summary),
            detail.ToString(),
            plan.Definition.Label);
    }

    /// <summary>
    /// A forced result reports its outcome without reading Rolls. Otherwise the first roll is the
    /// attack, and it is logged in detail before the fumble check, so a natural 1 still shows its
    /// dice.
    /// </summary>
    private static void Attack(PartResult result, StringBuilder narrative, StringBuilder detail,
        List<string> summary)
    {
        string label = string.IsNullOrWhiteSpace(result.Part.Label) ? "Attack" : result.Part.Label;
        if (result.Forced)
        {
            // A critical takes precedence over Hit. A Hit of null reads as a miss because only
            // true yields "hit".
            string outcome = result.Critical ? "**critical hit**" : result.Hit == true ? "**hit**" : "**miss**";
            narrative.AppendLine($"{label}: forced {outcome}.  ");
            detail.AppendLine($"{label}: forced, no dice rolled  ");
            summary.Add("*Forced*");
            return;
        }

        // This line expects at least one roll whenever the part is not forced. Any further rolls
        // are ignored.
        Dice.RollResult roll = result.Rolls[0];
        detail.AppendLine($"{label}: {roll}  ");

        if (result.Fumble)
        {
            narrative.AppendLine($"**Whiff!** A natural 1 on the **{label}**.  ");
            summary.Add("***Fail***");
            return;
        }

        string crit = result.Critical ? " ***critically***" : string.Empty;
        // The total is shown as the armour class it reaches, with no comparison to a target. For
        // example, a roll totalling 17 reads "hits AC 17".
        narrative.AppendLine($"{label}{crit} hits **AC {roll.Value}**.  ");
        // A critical puts "Crit" and the value on two summary lines through the embedded hard
        // break.
        summary.Add(result.Critical ? $"***Crit***  \n**{roll.Value}**" : $"**{roll.Value}**");
    }

    private static void Damage(PartResult result, StringBuilder narrative, StringBuilder detail,
        List<string> summary)
    {
        // Damage already folded into the plan's combined expression is reported once, by Combined,
        // so it is not listed twice.
        if (result.ContributedToCombined)
            return;

        // An empty resolved expression silences the part completely, even when Error is set.
        if (result.ResolvedExpression.Length == 0)
            return;

        string label = string.IsNullOrWhiteSpace(result.Part.Label) ? "Damage" : result.Part.Label;
        int times = result.Repeat;
        string type = string.IsNullOrWhiteSpace(result.Part.DamageType) ? string.Empty : " " + result.Part.DamageType;

        // Any rolls present are listed before the error check. With Repeat 3 the lines read "Fire
        // 1", "Fire 2" and "Fire 3". With Repeat 1 no number is added.
        for (int i = 0; i < result.Rolls.Count; i++)
        {
            string numbered = times > 1 ? $" {i + 1}" : string.Empty;
            narrative.AppendLine($"{label}{numbered}: **{result.Rolls[i].Value}**{type}  ");
            detail.AppendLine($"{label}{numbered}: {result.Rolls[i]}  ");
        }

        if (result.Error is not null)
        {
            narrative.AppendLine($"**{label}** could not be rolled: {result.Error}  ");
            detail.AppendLine($"{label}: {result.ResolvedExpression} - {result.Error}  ");
            return;
        }

        // A separate total line appears only for repeated rolls, because a single roll's value
        // already is the total.
        if (times > 1)
            narrative.AppendLine($"{label} totals **{result.Total}**.  ");

        summary.Add($"**{result.Total}**");
        // For example, this produces "Sources: 2d6 + 3 [Fire] × 2", with the tags left in for
        // reading.
        detail.AppendLine($"Sources: {result.ResolvedExpression} × {times}  ");
    }

    /// <summary>
    /// A Wrap part surfaces only when it failed, and then only in the detail log.
    /// </summary>
    private static void Wrap(PartResult result, StringBuilder detail)
    {
        if (result.Error is null)
            return;

        string label = string.IsNullOrWhiteSpace(result.Part.Label) ? "Wrap" : result.Part.Label;
        detail.AppendLine($"{label}: {result.Error}  ");
    }

    private static void Save(PartResult result, StringBuilder narrative, StringBuilder detail,
        List<string> summary)
    {
        // An unset SaveAbility falls back to Dex.
        string abilityName = Ability.Name(result.Part.SaveAbility ?? "Dex");
        int dc = result.SaveDc;

        // In "Make" mode the character rolls the save. Any other mode describes a save that
        // targets must make.
        if (result.Part.SaveMode == "Make")
        {
            if (result.Forced)
            {
                string outcome = result.SaveSucceeded == true ? "**succeeds**" : "**fails**";
                narrative.AppendLine($"{abilityName} saving throw: forced - {outcome}.  ");
                detail.AppendLine($"{abilityName} save: forced, no dice rolled  ");
                summary.Add("*Forced*");
                return;
            }

            Dice.RollResult saveRoll = result.Rolls[0];
            detail.AppendLine($"{abilityName} save: {saveRoll}  ");

            // A DC of 0 counts as no DC, so only the rolled value is reported, without pass or
            // fail.
            if (dc == 0)
            {
                narrative.AppendLine($"{abilityName} saving throw: **{saveRoll.Value}**.  ");
                summary.Add($"**{saveRoll.Value}**");
                return;
            }

            // A SaveSucceeded of null is reported as a failure.
            string pass = result.SaveSucceeded == true ? "**succeeds**" : "**fails**";
            narrative.AppendLine($"{abilityName} saving throw: **{saveRoll.Value}** against DC {dc} - {pass}.  ");
            summary.Add($"**{saveRoll.Value}**");
            return;
        }

        string half = result.Part.HalfOnSave ? ", taking half as much on a success" : string.Empty;
        narrative.AppendLine(dc == 0
            ? $"Targets make a **{abilityName}** saving throw{half}. No DC is set.  "
            : $"Targets make a **DC {dc} {abilityName}** saving throw{half}.  ");

        // The summary gets an entry only when a DC is set, so a DC-less target save adds nothing
        // to it.
        if (dc != 0)
            summary.Add($"DC {dc}");
    }

    /// <summary>
    /// A generic part reports its error, or its label alone when nothing was rolled, or else the
    /// value of its first roll.
    /// </summary>
    private static void Effect(PartResult result, StringBuilder narrative, StringBuilder detail,
        List<string> summary)
    {
        string label = string.IsNullOrWhiteSpace(result.Part.Label) ? "Effect" : result.Part.Label;
        if (result.Error is not null)
        {
            narrative.AppendLine($"**{label}** could not be rolled: {result.Error}  ");
            detail.AppendLine($"{label}: {result.ResolvedExpression} - {result.Error}  ");
            return;
        }

        if (result.Rolls.Count == 0)
        {
            narrative.AppendLine($"{label}  ");
            return;
        }

        narrative.AppendLine($"{label}: **{result.Rolls[0].Value}**  ");
        detail.AppendLine($"{label}: {result.Rolls[0]}  ");
        summary.Add($"**{result.Rolls[0].Value}**");
    }

    /// <summary>
    /// This method does nothing unless the plan carries a combined expression. An error replaces
    /// the roll in both the narrative and the detail.
    /// </summary>
    private static void Combined(RollPlanResult plan, string total, StringBuilder narrative,
        StringBuilder detail, List<string> summary)
    {
        if (plan.CombinedExpression is null)
            return;

        if (plan.CombinedError is not null)
        {
            narrative.AppendLine($"The roll could not be made: {plan.CombinedError}  ");
            detail.AppendLine($"{total}: {plan.CombinedExpression} - {plan.CombinedError}  ");
            return;
        }

        // The null-forgiving operator relies on CombinedRoll being set whenever CombinedExpression
        // is set and CombinedError is null.
        Dice.RollResult roll = plan.CombinedRoll!;
        // The value is labelled HP whether it is damage or restoration.
        narrative.AppendLine($"{total}: **{roll.Value} HP**.  ");
        detail.AppendLine($"{total}: {roll}  ");
        detail.AppendLine($"Sources: {plan.CombinedExpression}  ");
        summary.Add($"**{roll.Value}**");
    }
}
