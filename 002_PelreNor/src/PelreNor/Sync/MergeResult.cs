namespace PelreNor.Sync;

/// <summary>What a pull actually did locally.</summary>
public sealed record MergeResult(int Inserted, int Updated, int Ignored)
{
    /// <summary>
    /// Ignored rows are already current, so they are left out of this count.
    /// </summary>
    public int Changed => Inserted + Updated;

    public override string ToString() => $"{Inserted} added, {Updated} updated, {Ignored} already current";
}
