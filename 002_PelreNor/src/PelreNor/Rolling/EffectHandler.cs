using PelreNor.Entities;
using Dice;

namespace PelreNor.Rolling;

/// <summary>Rolls an effect part's expression on its own, so its dice show under its name. A part with no expression
/// applies without rolling.</summary>
public sealed class EffectHandler : IRollPartHandler
{
    public PartResult Execute(RollPart part, RollContext context)
    {
        // A blank expression is applied without any dice or error.
        if (string.IsNullOrWhiteSpace(part.Expression))
            return new PartResult { Part = part, Applied = true };

        string expression = RollPartPreview.BuildDamage(context.Db, context.Character, part, false, 0);
        // A failed roll is still Applied. It carries the error and the expression in place of
        // dice.
        if (!RollExpression.TryRoll(expression, out RollResult result, out string error))
            return new PartResult { Part = part, Applied = true, ResolvedExpression = expression, Error = error };

        // Nothing is added to context.Combined, so a later Wrap never takes in an effect.
        return new PartResult { Part = part, Applied = true, ResolvedExpression = expression, Rolls = [result] };
    }
}
