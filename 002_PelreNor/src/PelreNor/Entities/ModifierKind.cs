namespace PelreNor.Entities;

/// <summary>
/// A wrap part's behaviour, stored on RollPart.Modifier. Every modifier wraps exactly one
/// inner result.
/// </summary>
public static class ModifierKind
{
    /// <summary>
    /// Multiply the inner result's dice counts. Modifiers themselves are left as rolled.
    /// </summary>
    public const string ScaleDice = "ScaleDice";

    /// <summary>Roll a fixed number of dice and add them on (Hex, Hunter's Mark, Colossus Slayer).</summary>
    public const string AppendDice = "AppendDice";

    /// <summary>Add a fixed amount outright.</summary>
    public const string AppendFlat = "AppendFlat";

    /// <summary>
    /// Same string as RollPartKind.Wrap, but this one is a RollPart.Modifier value, not a part
    /// type.
    /// </summary>
    public const string Wrap = "Wrap";
}
