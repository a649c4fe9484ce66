namespace PelreNor.Rolling;

/// <summary>
/// Kinds retained after retirement because existing rows still carry them. New actions must
/// be authored as Kind=RollPlan with plan parts.
/// </summary>
public static class LegacyActionKind
{
    /// <summary>
    /// These are only for reading existing rows. New actions use Kind=RollPlan.
    /// </summary>
    public const string Attack = "Attack";
    public const string Roll = "Roll";
}
