using PelreNor.Entities;
using Dice;

namespace PelreNor.Rolling;

/// <summary>Rolls a damage part — the card's baseline damage, a stored spell's damage, or an item's or weapon's damage —
/// doubled on a critical and repeated and scaled as the card says.</summary>
public sealed class DamageHandler : IRollPartHandler
{
    /// <summary>
    /// Any RepeatMode other than "Separate" feeds the plan's combined roll and rolls nothing here.
    /// </summary>
    public PartResult Execute(RollPart part, RollContext context)
    {
        int steps = context.StepsFor(part);
        string expression = RollPartPreview.BuildDamage(
            context.Db, context.Character, part, context.State.Critical, steps);
        // An empty expression still counts as applied; it rolls nothing and reports no error.
        if (expression.Length == 0) return new PartResult { Part = part, Applied = true };

        // Repeat 1 with 2 steps and ScaleRepeat 1 gives 3 rolls. The floor of 1 means a part with
        // Repeat 0 and no scaling still rolls once.
        int count = System.Math.Max(part.Repeat + (steps * part.ScaleRepeat), 1);

        if (part.RepeatMode != "Separate")
        {
            // Each repetition is its own array element, so the chat prints it as a separate chip. Joining them with "+" instead
            // would collapse the chain — and a lone dX roll's chip — into one arithmetic sentence.
            for (int i = 0; i < count; i++) context.Combined.Add(expression);
            return new PartResult { Part = part, Applied = true, ResolvedExpression = expression,
                ContributedToCombined = true };
        }

        var rolls = new System.Collections.Generic.List<RollResult>();
        var total = 0;
        string error = null;
        for (int i = 0; i < count; i++)
        {
            // The first failure stops the loop. Rolls already made stay in the result next to the
            // error.
            if (!RollExpression.TryRoll(expression, out RollResult result, out string rollError)) { error = rollError; break; }
            rolls.Add(result);
            total += result.Value;
        }
        return new PartResult { Part = part, Applied = true, ResolvedExpression = expression,
            Rolls = rolls, Total = total, Repeat = count, Error = error };
    }
}
