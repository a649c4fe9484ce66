using System.Net.Sockets;

namespace PelreNor.Sync;

/// <summary>The outcome of one sync attempt with one peer.</summary>
public sealed record PeerSyncResult(Peer Peer, MergeResult? Merge, string? Error)
{
    /// <summary>True when the sync ran to the end.</summary>
    public bool Succeeded => Error == null;
}

/// <summary>
/// Listens for peers on the tailnet, discovers them, and syncs with each of them in turn.
/// The service layer owns the sockets and every presentation layer reports through it
/// (a console tray, the web API). Nothing here is UI.
/// </summary>
public sealed class SyncService : IDisposable
{
    public const int DefaultPort = 47600;

    private readonly Guid _nodeId;
    private readonly TcpListener _listener;
    private readonly Func<GameAccountantDbContext> _openContext;
    private readonly PeerDiscovery? _discovery;
    /// <summary>
    /// A single slot shared by incoming and outgoing exchanges, so only one sync touches the
    /// database at a time in either direction.
    /// </summary>
    private readonly SemaphoreSlim _databaseGate = new(1, 1);
    private readonly CancellationTokenSource _shutdown = new();
    private bool _disposed;

    /// <summary>
    /// <paramref name="openContext"/> must return a database already migrated and seeded, and
    /// the function is expected to be called once per connection (the context is one DI
    /// scope's). <paramref name="discovery"/> is optional: a listener still accepts peers that
    /// dial in, it just never reaches out.
    /// </summary>
    public SyncService(Guid nodeId, TcpListener listener, Func<GameAccountantDbContext> openContext,
                       PeerDiscovery? discovery)
    {
        _nodeId = nodeId;
        _listener = listener;
        _openContext = openContext;
        _discovery = discovery;
    }

    /// <summary>One line of human-readable status, for the console's sync log.</summary>
    public event EventHandler<string>? Activity;

    /// <summary>
    /// Raised when a sync actually merged something in, from either direction. Anything showing
    /// rolls and notes for the room listens for this rather than asking the database again on a
    /// timer.
    /// </summary>
    public event EventHandler<SyncChangedEventArgs>? Changed;

    /// <summary>Raises <see cref="Changed"/> when the merge changed at least one row.</summary>
    private void RaiseChanged(MergeResult merge, bool locallyInitiated)
    {
        if (merge.Changed > 0) Changed?.Invoke(this, new SyncChangedEventArgs(merge, locallyInitiated));
    }

    /// <summary>Starts accepting peers on the listener. Call once, at startup.</summary>
    public void StartListening() =>
        _ = Task.Run(AcceptLoopAsync);

    private async Task AcceptLoopAsync()
    {
        while (!_shutdown.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                // The shutdown token ends a pending accept when Dispose cancels it. The listener
                // being stopped ends it too, through the exceptions caught below.
                client = await _listener.AcceptTcpClientAsync(_shutdown.Token);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException or InvalidOperationException)
            {
                break;
            }

            // Each connection is served on its own task so a slow peer never holds up the next
            // accept. Concurrent exchanges still queue on the database gate.
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                using var stream = client.GetStream();
                var merge = await SyncProtocol.ExchangeAsync(stream, _nodeId, _openContext,
                                                             _databaseGate, _shutdown.Token);
                Activity?.Invoke(this, merge.Changed > 0
                    ? $"Sync from a peer: {merge}"
                    : "Sync from a peer: already up to date");
                RaiseChanged(merge, locallyInitiated: false);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Activity?.Invoke(this, "A peer's sync failed: " + ex.Message);
            }
        }
    }

    /// <summary>Syncs with every peer discovery knows about, one at a time.</summary>
    public async Task<IReadOnlyList<PeerSyncResult>> SyncWithAllAsync(CancellationToken cancellation = default)
    {
        var results = new List<PeerSyncResult>();
        // Without discovery the list is empty, so only peers that dial in ever sync.
        foreach (var peer in _discovery?.Peers ?? [])
            results.Add(await SyncWithAsync(peer, cancellation));
        return results;
    }

    /// <summary>
    /// Tries each of a peer's addresses until one connects. A peer may answer on several (an
    /// IPv4 and an IPv6 one is common), and only one of them is reachable from here.
    /// </summary>
    public async Task<PeerSyncResult> SyncWithAsync(Peer peer, CancellationToken cancellation = default)
    {
        string? lastError = null;
        foreach (var host in peer.Hosts)
        {
            try
            {
                using var client = new TcpClient();
                using var attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
                // The ten-second limit covers only the connect, because the exchange below is
                // given the caller's token and not the attempt's.
                attempt.CancelAfter(TimeSpan.FromSeconds(10));
                await client.ConnectAsync(host, peer.Port, attempt.Token);

                using var stream = client.GetStream();
                var merge = await SyncProtocol.ExchangeAsync(stream, _nodeId, _openContext,
                                                             _databaseGate, cancellation);
                RaiseChanged(merge, locallyInitiated: true);
                return new PeerSyncResult(peer, merge, null);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex) when (ex is SocketException or OperationCanceledException)
            {
                // An unreachable host or a timed-out connect moves on to the next address, and
                // only the last such error is kept.
                lastError = $"could not reach {host}:{peer.Port}";
            }
            catch (Exception ex)
            {
                // A failure after connecting is returned at once, so the peer's remaining
                // addresses are not tried.
                return new PeerSyncResult(peer, null, ex.Message);
            }
        }

        // An empty Hosts list never sets lastError, which is why the fallback message is needed.
        return new PeerSyncResult(peer, null, lastError ?? "no address to try");
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Cancelling comes first, so the pending accept and any running exchange see the token
        // before the listener is stopped.
        _shutdown.Cancel();
        try { _listener.Stop(); }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException) { }
        _shutdown.Dispose();
        _databaseGate.Dispose();
    }
}
