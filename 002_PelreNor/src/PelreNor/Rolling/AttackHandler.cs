using System.Linq;
using PelreNor.Entities;
using Dice;

namespace PelreNor.Rolling;

/// <summary>Rolls the d20 attack with the character's attack bonus, modified by Advantage or Disadvantage and the
/// character's critical range, and records hit and critical. A scenario that forces the attack dictates the outcome
/// instead.</summary>
public sealed class AttackHandler : IRollPartHandler
{
    private const string AdvantageCondition = "Advantage";
    private const string DisadvantageCondition = "Disadvantage";

    public PartResult Execute(RollPart part, RollContext context)
    {
        var scenario = context.Scenario;
        if (scenario is not null && scenario.ForcesAttack)
        {
            // The scenario dictates the outcome, so nothing is rolled and no dice say it was. A critical implies a hit.
            bool forcedCritical = scenario.Critical == true;
            // Only an explicit false misses. A null Hit counts as a hit, and a forced critical is
            // a hit whatever Hit says.
            bool hit = forcedCritical || scenario.Hit != false;
            context.State.Hit = hit;
            context.State.Critical = forcedCritical;
            // A forced miss is reported as a fumble, the same as a rolled one.
            return new PartResult { Part = part, Applied = true, Forced = true,
                Hit = hit, Critical = forcedCritical, Fumble = !hit };
        }

        // The character's critical range goes into the pipeline, so a widened range is marked
        // critical by ReadOutcome.
        var expression = AttackPipeline.Build(RollPartPreview.AttackBonus(context.Db, context.Character, part),
            context.ActiveConditions.Contains(AdvantageCondition),
            context.ActiveConditions.Contains(DisadvantageCondition),
            StatBlock.CriticalOn(context.Character));
        RollResult roll = Roller.Roll(expression);

        var (critical, fumble) = AttackPipeline.ReadOutcome(roll);
        // No armour class is compared here. Every roll except a fumble sets Hit, so OnHit parts
        // then apply.
        context.State.Hit = !fumble;
        context.State.Critical = critical;

        return new PartResult
        {
            Part = part, Applied = true, ResolvedExpression = expression,
            Rolls = [roll], Hit = !fumble, Critical = critical, Fumble = fumble,
        };
    }
}
