namespace PelreNor.Entities;

/// <summary>
/// How many times a group's contents are rolled, stored on RollPart.RepeatMode.
///
/// The two diverge only when the group holds more than one roll part (a weapon rolled
/// separately from its own damage).
/// </summary>
public static class RepeatMode
{
    /// <summary>A whole repetition's results are concatenated first, then the group's
    /// modifier children (fallback 0) wrap that combined set.</summary>
    public const string Combined = "Combined";

    /// <summary>Each roll part keeps its own fallback handling across every repetition; a
    /// modifier group then pools the repeated results of the roll part it wraps.</summary>
    public const string Separate = "Separate";
}
