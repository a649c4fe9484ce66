using PelreNor.Entities;
using Dice;

namespace PelreNor.Rolling;

/// <summary>Per-part evaluation result.</summary>
public sealed record PartResult
{
    /// <summary>The row backing this result.</summary>
    public required RollPart Part { get; init; }
    /// <summary>False when the part was gated off by activation/condition and no
    /// handler ran.</summary>
    public bool Applied { get; init; }
    /// <summary>Why the part was skipped.</summary>
    public string? SkipReason { get; init; }
    /// <summary>Part expression after token substitution — what actually rolled.</summary>
    public string ResolvedExpression { get; init; } = string.Empty;
    /// <summary>Every roll the part made.</summary>
    public IReadOnlyList<RollResult> Rolls { get; init; } = System.Array.Empty<RollResult>();
    /// <summary>Summed total across all repeats.</summary>
    public int Total { get; init; }
    /// <summary>How many times the part ran.</summary>
    public int Repeat { get; init; } = 1;
    /// <summary>Attack hit result; null for non-attack parts.</summary>
    public bool? Hit { get; init; }
    /// <summary>Attack crit.</summary>
    public bool Critical { get; init; }
    /// <summary>Attack fumble.</summary>
    public bool Fumble { get; init; }
    /// <summary>True/false for Save parts; null for others.</summary>
    public bool? SaveSucceeded { get; init; }
    /// <summary>DC rolled against, for Save parts.</summary>
    public int SaveDc { get; init; }
    /// <summary>Set when the part was applied via ForceHit rather than a real hit.</summary>
    public bool Forced { get; init; }
    /// <summary>Set when the part failed to resolve.</summary>
    public string? Error { get; init; }
    /// <summary>True when this part's rolls are included in
    /// <see cref="RollPlanResult.CombinedRoll"/>.</summary>
    public bool ContributedToCombined { get; init; }
}

/// <summary>Everything a roll-plan evaluation produced, in part order.</summary>
public sealed record RollPlanResult(
    RollDefinition Definition,
    Character Character,
    IReadOnlyList<PartResult> Parts,
    string? CombinedExpression,
    RollResult? CombinedRoll,
    string? CombinedError);
