namespace PelreNor.Entities;

/// <summary>
/// A roll part's kind, stored on RollPart.PartType. Owns the queryable half of a
/// part's type: which constants are legal and which ones produce roll lines.
/// </summary>
public static class RollPartKind
{
    /// <summary>
    /// These are stored as text in PartType, so renaming one breaks saved parts.
    /// </summary>
    public const string Attack = "Attack";
    public const string Damage = "Damage";

    /// <summary>Contributes no dice of its own; an ordered container of modifier and roll
    /// children, each optionally repeated. A wrap's Formula is its key into the registry
    /// of known wraps.</summary>
    public const string Wrap = "Wrap";
    /// <summary>
    /// What a Save part means depends on RollPart.SaveMode. Impose has the player roll against a
    /// DC; Make yields pass/fail instead of damage.
    /// </summary>
    public const string Save = "Save";

    /// <summary>
    /// The proc primitive. The target rolls a save (when the part names one) and takes
    /// Damage on a failure (half on a success for a DC save). A part whose probability
    /// misses rolls nothing at all.
    /// </summary>
    public const string Effect = "Effect";
}
