namespace PelreNor.Entities;

/// <summary>
/// How a roll changes on a critical hit, stored on a damage-type handler's CritRule
/// config key.
/// </summary>
public static class CritRule
{
    /// <summary>No change on a critical hit.</summary>
    public const string None = "None";

    /// <summary>Double every dice count in the wrap's inner results, leaving modifiers flat.</summary>
    public const string DoubleDice = "DoubleDice";

    /// <summary>Roll the part a second time in addition to the ordinary result.</summary>
    public const string Extra = "Extra";
}
