// Stand-in for the dice library that `using Dice;` names, which no registry serves.
// It carries only what the callers in 002_PelreNor use.

namespace Dice;

/// <summary>What kind of die a <see cref="DieResult"/> is. This roller only rolls ordinary dice.</summary>
public enum DieType
{
    /// <summary>An ordinary die with faces from one to its number of sides.</summary>
    Normal,
}

/// <summary>What a die's face means for the roll.</summary>
[Flags]
public enum DieFlags
{
    /// <summary>Nothing special.</summary>
    None = 0,

    /// <summary>A kept die that met the critical threshold, or showed its top face when none was given.</summary>
    Critical = 1,

    /// <summary>A kept die that showed a one.</summary>
    Fumble = 2,

    /// <summary>A die that failed a check. Callers read it; this roller never sets it.</summary>
    Failure = 4,
}

/// <summary>One die that was rolled.</summary>
/// <param name="Value">The face it shows.</param>
/// <param name="DieType">What kind of die it is.</param>
/// <param name="Flags">Critical or fumble. A dropped die has none.</param>
/// <param name="Dropped">
/// True when a keep left this die out of the total, either on its own ("2d20kh1") or because
/// its whole repetition of a group was left out ("2{1d12 + 3}kh1").
/// </param>
public readonly record struct DieResult(int Value, DieType DieType, DieFlags Flags, bool Dropped);

/// <summary>The outcome of <see cref="Roller.Roll"/>: the total and every die rolled on the way.</summary>
public sealed class RollResult
{
    private readonly string expression;
    private readonly string shown;

    internal RollResult(string expression, int value, IReadOnlyList<DieResult> values, string shown)
    {
        this.expression = expression;
        this.shown = shown;
        Value = value;
        Values = values;
    }

    /// <summary>The total, counting only the kept dice.</summary>
    public int Value { get; }

    /// <summary>Every die rolled, in the order written, dropped ones included.</summary>
    public IReadOnlyList<DieResult> Values { get; }

    /// <summary>
    /// The expression, the faces each term rolled and the total, for example
    /// "2d20kh1cs20+5 => [17, 4 dropped] + 5 => 22".
    /// </summary>
    public override string ToString() => $"{expression} => {shown} => {Value}";
}
