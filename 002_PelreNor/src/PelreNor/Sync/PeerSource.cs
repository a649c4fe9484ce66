namespace PelreNor.Sync;

/// <summary>
/// How a row entered this peer's peer table.
/// </summary>
public enum PeerSource
{
    /// <summary>Announced itself over mDNS, or was heard and kept.</summary>
    Lan,

    /// <summary>Typed in by hand. Never evicted, never hidden as stale.</summary>
    Manual,
}
