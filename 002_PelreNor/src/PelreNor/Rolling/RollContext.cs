/*
 * Bundles what one roll needs: the database, the character, active conditions, an optional test
 * scenario and extra slot steps. It also holds a fresh RollState and Combined list that belong to
 * this context alone.
 */
using PelreNor.Entities;

namespace PelreNor.Rolling;

public sealed class RollState
{
    public bool? Hit { get; set; }
    public bool Critical { get; set; }
    public bool? SaveSucceeded { get; set; }
}

public sealed class RollContext
{
    public required GameAccountantDbContext Db { get; init; }
    public required Character Character { get; init; }
    public required ISet<string> ActiveConditions { get; init; }
    public TestScenario? Scenario { get; init; }

    public RollState State { get; } = new();
    public List<string> Combined { get; } = new();
    public int SlotSteps { get; init; }

    /// <summary>
    /// StepsFor passes the character's level and this context's SlotSteps to SpellScaling for the
    /// given part.
    /// </summary>
    public int StepsFor(RollPart part) =>
        SpellScaling.StepsFor(part, Character.Level, SlotSteps);
}
