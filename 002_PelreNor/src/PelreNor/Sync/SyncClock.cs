namespace PelreNor.Sync;

/// <summary>
/// The timestamp stamped onto synced data — and thus the last-write-wins comparator merges
/// order by. Issuance hands out strictly increasing timestamps, and a remote stamp observed
/// during sync pushes the high-water mark along, so a change made after pulling ranks after
/// what was pulled even when this device's clock is behind.
/// </summary>
public sealed class SyncClock
{
    private readonly Func<DateTime> _wallClock;
    private long _issued; // DateTime ticks; guarded by _gate
    private readonly System.Threading.Lock _gate = new();

    public SyncClock(Func<DateTime>? wallClock = null) => _wallClock = wallClock ?? (() => DateTime.UtcNow);

    /// <summary>Next timestamp to stamp: current UTC, forced strictly past anything issued.</summary>
    public DateTime Next()
    {
        using var _ = _gate.EnterScope();
        var now = _wallClock().Ticks;
        // When the wall clock is at or behind the last tick (stepped back, or a remote stamp ran
        // ahead), add one tick. For example, issued 100 and now 90 gives 101.
        _issued = now > _issued ? now : _issued + 1;
        return new DateTime(_issued, DateTimeKind.Utc);
    }

    /// <summary>
    /// Folds a timestamp from the remote into the clock, so subsequent Next() values
    /// outrank it.
    /// </summary>
    public void Observe(DateTime seen)
    {
        using var _ = _gate.EnterScope();
        // Only moves forward. An older remote stamp leaves the mark alone, so Next() never goes
        // backward.
        if (seen.Ticks > _issued) _issued = seen.Ticks;
    }

    /// <summary>
    /// Highest timestamp issued or observed.
    /// </summary>
    public DateTime HighWaterMark
    {
        get
        {
            using var _ = _gate.EnterScope();
            return new DateTime(_issued, DateTimeKind.Utc);
        }
    }
}
