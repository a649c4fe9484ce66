using Dice;
using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>Hydrates and executes a <see cref="RollDefinition"/> end to end:
/// <see cref="RollPartHandlers"/> evaluate the parts and the result is formatted
/// into an outcome.</summary>
public static class RollPlanRunner
{
    /// <summary>Run a definition's parts through the handler pipeline and get back
    /// the printable outcome.</summary>
    public static ActionOutcome Run(
        GameAccountantDbContext db,
        Character character,
        RollDefinition definition,
        ISet<string> activeConditions,
        int slotSteps = 0)
        => Run(db, character, definition, Parts(db, definition), activeConditions, slotSteps);

    /// <summary>Run an explicit part list.</summary>
    public static ActionOutcome Run(
        GameAccountantDbContext db,
        Character character,
        RollDefinition definition,
        IReadOnlyList<RollPart> parts,
        ISet<string> activeConditions,
        int slotSteps = 0)
        => OutcomeFormatter.Format(RunPlan(db, character, definition, parts, activeConditions, null, slotSteps));

    /// <summary>Run the given parts, returning a <see cref="Rolling.RollPlanResult"/>
    /// with every part (applied or skipped) plus the combined roll. Separate from
    /// <see cref="Run"/> so callers can evaluate without formatting.
    /// <paramref name="scenario"/> is an optional test seam (default null).</summary>
    public static RollPlanResult RunPlan(
        GameAccountantDbContext db,
        Character character,
        RollDefinition definition,
        IReadOnlyList<RollPart> parts,
        ISet<string> activeConditions,
        TestScenario? scenario,
        int slotSteps = 0)
    {
        // One context is shared by every part in this run, so whatever a handler records on it,
        // including Combined, is visible to later parts and to the combined step below.
        var ctx = new RollContext
        {
            Db = db,
            Character = character,
            ActiveConditions = activeConditions,
            Scenario = scenario,
            SlotSteps = slotSteps,
        };

        var results = new List<PartResult>();
        foreach (var part in parts)
        {
            // State is read fresh for each part, so any change an earlier handler makes to it can
            // gate later parts; part order matters.
            if (!PartApplicability.Applies(part, ctx.State, activeConditions, out var skipReason))
            {
                // Skipped parts are still recorded, keeping one result per input part in the same
                // order.
                results.Add(new PartResult { Part = part, Applied = false, SkipReason = skipReason });
                continue;
            }

            results.Add(RollPartHandlers.For(part.Kind).Execute(part, ctx));
        }

        // Combined expression: the contributing rolls collected during execution,
        // joined and rolled once.
        string? combinedExpression = null;
        RollResult? combinedRoll = null;
        string? combinedError = null;
        // With no contributing rolls, the combined expression, roll and error all stay null.
        if (ctx.Combined.Count > 0)
        {
            combinedExpression = RollExpression.Join(ctx.Combined);
            // A failed combined roll does not throw; the error is returned alongside the per-part
            // results.
            if (!RollExpression.TryRoll(combinedExpression, out combinedRoll, out var rollErr))
            {
                combinedError = rollErr;
            }
        }

        return new RollPlanResult(definition, character, results, combinedExpression, combinedRoll, combinedError);
    }

    /// <summary>All parts of a definition, in Order then Label.</summary>
    public static List<RollPart> Parts(GameAccountantDbContext db, RollDefinition definition)
        => db.RollParts
            .Where(p => p.RollDefinitionId == definition.Id)
            .OrderBy(p => p.Order)
            .ThenBy(p => p.Label)
            .ToList();
}
