namespace PelreNor.Sync;

/// <summary>What a sync merged in, and whether this side started it.</summary>
public sealed class SyncChangedEventArgs(MergeResult merge, bool locallyInitiated) : EventArgs
{
    public MergeResult Merge { get; } = merge;

    /// <summary>True when this side dialled the peer; false when a peer dialled in.</summary>
    public bool LocallyInitiated { get; } = locallyInitiated;
}
