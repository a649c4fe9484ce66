using PelreNor.Entities;
using Dice;

namespace PelreNor.Rolling;

/// <summary>Rolls a character's saving throw against a difficulty — the stored DC or the character's spell save DC — with
/// Advantage-or-Disadvantage, the ability's save bonus and the part's flat bonus, and records whether it succeeded. When the
/// scenario records a result, it instead adopts that result and says so.</summary>
public sealed class SaveHandler : IRollPartHandler
{
    private const string AdvantageCondition = "Advantage";
    private const string DisadvantageCondition = "Disadvantage";

    public PartResult Execute(RollPart part, RollContext context)
    {
        // With no ability named, the save is a Dex save.
        var ability = part.SaveAbility ?? "Dex";
        // A stored DC of 0 means the spell save DC is used.
        var dc = part.SaveDc != 0 ? part.SaveDc : StatBlock.SpellSaveDc(context.Db, context.Character);

        // Any mode other than "Make", null included, only reports the DC. The old outcome is
        // cleared so it cannot gate the parts after it.
        if (part.SaveMode != "Make")
        {
            // Nothing is rolled here, so the outcome stays unknown.
            context.State.SaveSucceeded = null;
            return new PartResult { Part = part, Applied = true, SaveDc = dc };
        }

        if (context.Scenario?.SaveSucceeded is { } recorded)
        {
            context.State.SaveSucceeded = recorded;
            return new PartResult { Part = part, Applied = true, Forced = true, SaveSucceeded = recorded, SaveDc = dc };
        }

        // The attack passes its critical range in this last argument. A save fixes it at 20
        // whatever the character's range.
        var expression = AttackPipeline.Build(StatBlock.SaveBonus(context.Db, context.Character, ability) + part.FlatBonus,
            context.ActiveConditions.Contains(AdvantageCondition),
            context.ActiveConditions.Contains(DisadvantageCondition),
            20);
        RollResult roll = Roller.Roll(expression);
        // Meeting the DC succeeds: 15 against DC 15 passes. When the DC is still 0 there is no
        // verdict.
        bool? succeeded = dc != 0 ? roll.Value >= dc : null;
        // With no verdict, an earlier save's outcome is left in state.
        if (succeeded is not null) context.State.SaveSucceeded = succeeded;

        return new PartResult { Part = part, Applied = true, ResolvedExpression = expression,
            Rolls = [roll], SaveSucceeded = succeeded, SaveDc = dc };
    }
}
