/*
 * Tests peer-to-peer sync between two saves on one machine. Each Side owns a temporary save, a
 * node id, a SyncClock and a SyncService listening on a loopback port. Exchange has one side dial
 * the other, then waits for the listener's Activity line and, when that line reports a merge, its
 * Changed event. That way both halves are finished before the asserts run. The tests cover rows
 * crossing both ways, later edits winning with node-id tie-breaks, clock catch-up, unique-index
 * conflicts, schema differences, a duplicated node id, and unreachable and slow peers.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using PelreNor;
using PelreNor.Entities;
using PelreNor.Sync;

namespace Tests;

public class SyncTests
{
    // A has the smaller node id, so a row that wins only by being later cannot be winning on the tie-break.
    private static readonly Guid NodeA = Guid.Parse("11111111-0000-0000-0000-000000000001");
    private static readonly Guid NodeB = Guid.Parse("22222222-0000-0000-0000-000000000002");

    /// <summary>One Vault: its own save, its own node id and clock, a listener on 127.0.0.1 and a SyncService.</summary>
    private sealed class Side : IDisposable
    {
        /// <summary>
        /// Each Side has its own temp save, removed on Dispose after the service has stopped.
        /// </summary>
        private readonly TempSave _save = new();
        /// <summary>
        /// Port 0 lets the OS choose a free loopback port, and Peer reads it back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly string _path;

        public Side(Guid id, Func<DateTime>? wallClock = null)
        {
            Id = id;
            // wallClock lets a test fix or shift the time this side's clock works from, as the tie
            // and clock-ahead tests do.
            Clock = new SyncClock(wallClock);
            // Opening and disposing a context once prepares the save before the path is built and
            // the service starts using Open.
            _save.Open().Dispose();
            _path = Path.Combine(_save.SaveFolder, GameAccountantDbContext.SaveFileName);
            _listener.Start();
            // The service gets Open as a factory, so every context it makes carries this side's
            // node id and clock. Discovery is off, and peers are given by hand.
            Service = new SyncService(id, _listener, Open, discovery: null);
            Service.StartListening();
        }

        public Guid Id { get; }
        public SyncClock Clock { get; }
        public SyncService Service { get; }
        /// <summary>
        /// A manual peer at this side's listening address, built afresh on each read.
        /// </summary>
        public Peer Peer => new(null, ["127.0.0.1"], ((IPEndPoint)_listener.LocalEndpoint).Port, PeerSource.Manual, DateTime.UtcNow);

        /// <summary>
        /// Every context gets NodeId and Clock, which is how rows saved through it come out with
        /// this side's origin and stamp.
        /// </summary>
        public GameAccountantDbContext Open() =>
            new(new DbContextOptionsBuilder<GameAccountantDbContext>().UseSqlite($"Data Source={_path}").Options)
            { NodeId = Id, Clock = Clock };

        public T Read<T>(Func<GameAccountantDbContext, T> read)
        {
            using var db = Open();
            return read(db);
        }

        /// <summary>
        /// Each Write is its own context and SaveChanges, so separate calls are separately stamped
        /// saves.
        /// </summary>
        public void Write(Action<GameAccountantDbContext> write)
        {
            using var db = Open();
            write(db);
            db.SaveChanges();
        }

        /// <summary>
        /// The service is disposed before the save so nothing keeps using a save that is being
        /// removed.
        /// </summary>
        public void Dispose()
        {
            Service.Dispose();
            _save.Dispose();
        }
    }

    /// <summary>The dialler's result, and what the listener reported once its own merge was done
    /// (its Activity line, and its Changed event, which follows the line when anything changed).</summary>
    private static async Task<(PeerSyncResult Dialler, string ListenerActivity, SyncChangedEventArgs? ListenerChanged)> Exchange(Side dialler, Side listener)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
        // thread that raises the listener's events.
        var activity = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var changed = new TaskCompletionSource<SyncChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult keeps only the first Activity line and Changed event, so later events
        // cannot throw.
        EventHandler<string> onActivity = (_, line) => activity.TrySetResult(line);
        EventHandler<SyncChangedEventArgs> onChanged = (_, e) => changed.TrySetResult(e);
        listener.Service.Activity += onActivity;
        listener.Service.Changed += onChanged;
        try
        {
            // The dialler's result can come back before the listener has finished its own merge,
            // hence the waits below.
            var result = await dialler.Service.SyncWithAsync(listener.Peer);
            var line = await activity.Task.WaitAsync(TimeSpan.FromSeconds(30));
            // Changed is awaited only when the line reports a merge that is not "already up to
            // date". Otherwise it is taken if already raised, else null. For example, a line
            // ending in "already up to date" yields null without waiting.
            var merged = line.StartsWith("Sync from a peer: ") && !line.EndsWith("already up to date")
                ? await changed.Task.WaitAsync(TimeSpan.FromSeconds(30))
                : changed.Task.IsCompleted ? changed.Task.Result : null;
            return (result, line, merged);
        }
        finally
        {
            // Handlers are removed so a later Exchange on the same sides does not complete these
            // finished sources.
            listener.Service.Activity -= onActivity;
            listener.Service.Changed -= onChanged;
        }
    }

    private static Character NewCharacter(string name) =>
        new() { Id = Guid.CreateVersion7(), Name = name, Class = "Rogue", Level = 2, CharacterTypeId = 1 };

    /// <summary>
    /// IgnoreQueryFilters lets the check see an actor whatever query filters would hide it.
    /// </summary>
    private static bool HasActor(GameAccountantDbContext db, Guid id) => db.Actors.IgnoreQueryFilters().Any(a => a.Id == id);

    /// <summary>Rows with this id in a table, read past the model (which may not match the table).</summary>
    private static int Count(Side side, string table, Guid id) => side.Read(db => db.Database.SqlQueryRaw<int>(
        $"SELECT COUNT(*) AS \"Value\" FROM \"{table}\" WHERE \"Id\" = {{0}}", id.ToString().ToUpperInvariant()).Single());

    /// <summary>
    /// Rows made on each side must arrive on the other in one exchange, and a repeat exchange must
    /// report no change.
    /// </summary>
    [Fact]
    public async Task OneExchangeBringsEachSidesRowsToTheOtherAndASecondChangesNothing()
    {
        using var a = new Side(NodeA);
        using var b = new Side(NodeB);
        await Exchange(a, b); // the two fresh saves settle their seeded rows first
        var wren = NewCharacter("Wren");
        var log = new ActionLog { Id = Guid.CreateVersion7(), CharacterId = wren.Id, Weapon = "Dagger", ResultsText = "hit for 4" };
        var encounter = new Encounter { Id = Guid.CreateVersion7(), Number = 7 };
        a.Write(db => { db.Characters.Add(wren); db.ActionLogs.Add(log); });
        b.Write(db => db.Encounters.Add(encounter));

        var (first, _, listener) = await Exchange(a, b);

        Assert.True(first.Succeeded, first.Error);
        // From the dialler's side one row was inserted: the Encounter made on B.
        Assert.Equal((1, 0), (first.Merge!.Inserted, first.Merge.Updated));
        Assert.False(listener!.LocallyInitiated);
        Assert.Equal((3, 0), (listener.Merge.Inserted, listener.Merge.Updated)); // Actors + Characters + AttackLogs
        b.Read(db =>
        {
            var arrived = db.Characters.Single(c => c.Id == wren.Id); // the Characters row joined to its Actors row
            Assert.Equal(("Wren", "Rogue", 2, NodeA), (arrived.Name, arrived.Class, arrived.Level, arrived.OriginNodeId));
            // The lambda returns a bool only to give Read a result type; the asserts inside do the
            // checking.
            return Assert.Single(db.ActionLogs.Where(l => l.Id == log.Id)).ResultsText == "hit for 4";
        });
        Assert.Equal(7, a.Read(db => db.Encounters.Single(e => e.Id == encounter.Id).Number));

        var (second, activity, changed) = await Exchange(a, b);

        Assert.True(second.Succeeded, second.Error);
        // A repeat exchange merges nothing, so the listener raises no Changed event and its line
        // says it is up to date.
        Assert.Equal(0, second.Merge!.Changed);
        Assert.Null(changed);
        Assert.Contains("already up to date", activity);
    }

    [Fact]
    public async Task LaterEditWinsOnBothSidesCharacterFollowsItsActorAndMonotonicColumnsKeepTheLarger()
    {
        using var a = new Side(NodeA);
        using var b = new Side(NodeB);
        var wren = NewCharacter("Wren");
        var combatant = new EncounterCombatant { Id = Guid.CreateVersion7(), EncounterId = Guid.CreateVersion7(), Name = "Wren" };
        a.Write(db => { db.Characters.Add(wren); db.EncounterCombatants.Add(combatant); });
        await Exchange(a, b);

        // B edits first and has the larger turn count; A edits later and has the longer total time.
        b.Write(db =>
        {
            db.Characters.Single(c => c.Id == wren.Id).Level = 4;
            var row = db.EncounterCombatants.Single(c => c.Id == combatant.Id);
            (row.Name, row.TurnsTaken, row.TotalTurnSeconds) = ("Wren (B)", 5, 12.5);
        });
        a.Write(db =>
        {
            db.Characters.Single(c => c.Id == wren.Id).Level = 6; // a Characters column; the stamp is in Actors
            var row = db.EncounterCombatants.Single(c => c.Id == combatant.Id);
            (row.Name, row.TurnsTaken, row.TotalTurnSeconds) = ("Wren (A)", 3, 40.25);
        });

        var (result, _, _) = await Exchange(a, b);

        Assert.True(result.Succeeded, result.Error);
        foreach (var side in new[] { a, b })
        {
            // Level 6 on both sides shows the Characters row following its Actors row's later
            // stamp.
            Assert.Equal(6, side.Read(db => db.Characters.Single(c => c.Id == wren.Id).Level));
            var row = side.Read(db => db.EncounterCombatants.Single(c => c.Id == combatant.Id));
            // OriginNodeId NodeA shows the row was taken from A. Only the turn count, B's 5 over
            // A's 3, is kept as the larger value.
            Assert.Equal(("Wren (A)", 5, 40.25, NodeA), (row.Name, row.TurnsTaken, row.TotalTurnSeconds, row.OriginNodeId));
        }
    }

    [Fact]
    public async Task EditsStampedAtTheSameInstantGoToTheLargerNodeIdOnBothSides()
    {
        // Both clocks return one fixed instant, so both inserts of the same id carry equal stamps
        // and only the node id can decide.
        var instant = DateTime.UtcNow.AddDays(1);
        using var a = new Side(NodeA, () => instant);
        using var b = new Side(NodeB, () => instant);
        var id = Guid.CreateVersion7();
        a.Write(db => db.Actors.Add(new Actor { Id = id, Name = "Tie from A" }));
        b.Write(db => db.Actors.Add(new Actor { Id = id, Name = "Tie from B" }));

        await Exchange(a, b);

        // B has the larger node id, and both sides end with B's name.
        Assert.All(new[] { a, b }, side => Assert.Equal("Tie from B", side.Read(db => db.Actors.Single(x => x.Id == id).Name)));
    }

    [Fact]
    public async Task MergedStampsPushTheClockSoALaterLocalEditOutranksARowFromAPeerWhoseClockIsAhead()
    {
        using var a = new Side(NodeA);
        // B's clock runs an hour ahead, so its stamp is later than A's wall time.
        using var b = new Side(NodeB, () => DateTime.UtcNow.AddHours(1));
        var scout = new Actor { Id = Guid.CreateVersion7(), Name = "Scout" };
        b.Write(db => db.Actors.Add(scout));
        var stamped = b.Read(db => db.Actors.Single(x => x.Id == scout.Id).UpdatedUtc);

        await Exchange(a, b);
        // After merging B's row, A's clock must have reached at least B's stamp. A's next edit is
        // then stamped after it and wins on both sides.
        Assert.True(a.Clock.HighWaterMark >= stamped);
        a.Write(db => db.Actors.Single(x => x.Id == scout.Id).Name = "Scout, renamed on A");
        await Exchange(a, b);

        Assert.All(new[] { a, b }, side => Assert.Equal("Scout, renamed on A", side.Read(db => db.Actors.Single(x => x.Id == scout.Id).Name)));
    }

    [Fact]
    public async Task ARowAUniqueIndexRefusesIsLeftOutWithItsChildAndTheRestStillMerges()
    {
        using var a = new Side(NodeA);
        using var b = new Side(NodeB);
        await Exchange(a, b);
        var ours = NewCharacter("Grog");
        var theirs = NewCharacter("Grog"); // same campaign and name: Actors' unique index
        var other = new Actor { Id = Guid.CreateVersion7(), Name = "Other" };
        a.Write(db => db.Characters.Add(ours));
        b.Write(db => { db.Characters.Add(theirs); db.Actors.Add(other); });

        var (result, _, _) = await Exchange(a, b);

        Assert.True(result.Succeeded, result.Error);
        // On A only the unrelated actor counts as inserted.
        Assert.Equal(1, result.Merge!.Inserted);
        Assert.True(a.Read(db => HasActor(db, ours.Id) && !HasActor(db, theirs.Id) && HasActor(db, other.Id)));
        Assert.Equal(0, Count(a, "Characters", theirs.Id)); // no Characters row without its Actors row
        Assert.Equal("Grog", a.Read(db => db.Characters.Single(c => c.Id == ours.Id).Name));
    }

    [Fact]
    public async Task OnlyTheColumnsBothSidesHaveAreMerged()
    {
        using var a = new Side(NodeA);
        using var b = new Side(NodeB);
        b.Write(db => db.Database.ExecuteSqlRaw("ALTER TABLE \"Encounters\" DROP COLUMN \"CurrentCombatantId\"")); // an older schema
        var encounter = new Encounter { Id = Guid.CreateVersion7(), Number = 3, CurrentCombatantId = Guid.CreateVersion7() };
        a.Write(db => db.Encounters.Add(encounter));

        await Exchange(a, b);

        // Raw Count is used because B's table no longer matches the model, which still maps
        // CurrentCombatantId.
        Assert.Equal(1, Count(b, "Encounters", encounter.Id));
    }

    [Fact]
    public async Task APeerClaimingTheSameNodeIdIsRefusedAndNothingIsMerged()
    {
        using var a = new Side(NodeA);
        // Both sides claim NodeA.
        using var b = new Side(NodeA);
        var fromA = new Actor { Id = Guid.CreateVersion7(), Name = "Only on A" };
        var fromB = new Actor { Id = Guid.CreateVersion7(), Name = "Only on B" };
        a.Write(db => db.Actors.Add(fromA));
        b.Write(db => db.Actors.Add(fromB));

        var (result, activity, changed) = await Exchange(a, b);

        // The exchange fails with an error naming the node id. The listener reports failure, and
        // neither side gains the other's actor.
        Assert.False(result.Succeeded);
        Assert.Null(result.Merge);
        Assert.Contains("own id", result.Error);
        Assert.Contains("failed", activity);
        Assert.Null(changed);
        Assert.False(a.Read(db => HasActor(db, fromB.Id)));
        Assert.False(b.Read(db => HasActor(db, fromA.Id)));
    }

    [Fact]
    public async Task APeerThatDoesNotAnswerIsReportedUnreachable()
    {
        using var a = new Side(NodeA);
        // The port is taken from a listener that is stopped again, so nothing is listening there.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();

        var result = await a.Service.SyncWithAsync(new Peer(null, ["127.0.0.1"], port, PeerSource.Manual, DateTime.UtcNow));

        Assert.Null(result.Merge);
        Assert.Equal($"could not reach 127.0.0.1:{port}", result.Error);
    }

    [Fact]
    public async Task AnExchangeOutlastingTheConnectTimeoutCompletesAndTheCallersCancelIsHonoured()
    {
        using var a = new Side(NodeA);
        using var b = new Side(NodeB);
        // This listener is never served by a SyncService; a hand-written task answers it, so the
        // test controls when the reply comes.
        var slow = new TcpListener(IPAddress.Loopback, 0);
        slow.Start();
        var peer = new Peer(null, ["127.0.0.1"], ((IPEndPoint)slow.LocalEndpoint).Port, PeerSource.Manual, DateTime.UtcNow);

        // The peer connects at once but answers only after the ten seconds a connection is given.
        var answering = Task.Run(async () =>
        {
            using var client = await slow.AcceptTcpClientAsync();
            await Task.Delay(TimeSpan.FromSeconds(11));
            // After waiting past the ten seconds, B's half of the protocol runs directly with its
            // own semaphore.
            return await SyncProtocol.ExchangeAsync(client.GetStream(), NodeB, b.Open, new SemaphoreSlim(1, 1), CancellationToken.None);
        });
        var result = await a.Service.SyncWithAsync(peer);

        Assert.True(result.Succeeded, result.Error);
        // The two saves have not exchanged before, so B's merge is expected to change rows.
        Assert.True((await answering).Changed > 0);

        // A peer that never answers: the caller's cancel ends the sync rather than being reported as unreachable.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
        // No task accepts this second connection, so nothing answers. The 500 ms token must end
        // the call with a cancellation rather than an unreachable result.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => a.Service.SyncWithAsync(peer, cancel.Token));
        slow.Stop();
    }
}
