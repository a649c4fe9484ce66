namespace PelreNor.Rolling;

/// <summary>
/// What acting on a sheet entry produced: one sentence for the log, a one-line
/// chip in the action bar, and the breakdown a tooltip shows on demand.
/// </summary>
public readonly record struct ActionOutcome(string Narrative, string Summary, string Detail, string Label);
