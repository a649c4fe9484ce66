namespace PelreNor.Entities;

/// <summary>
/// When a roll part is in play, stored on RollPart.Applicability. Parts that don't apply
/// are skipped outright, and vanish from breakdowns, rather than appearing with 0.
/// </summary>
public static class Applicability
{
    /// <summary>
    /// These are persisted as text, so changing one detaches saved parts from their condition.
    /// </summary>
    public const string Always = "Always";
    public const string OnHit = "OnHit";
    public const string OnCriticalHit = "OnCriticalHit";
    public const string OnMiss = "OnMiss";
    public const string OnFailedSave = "OnFailedSave";
    public const string OnSuccessfulSave = "OnSuccessfulSave";
}
