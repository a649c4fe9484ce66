namespace PelreNor.Sync;

using System.Collections.Concurrent;
using Makaretu.Dns;

/// <summary>
/// Finds other Game Accountant Vaults on the local network, and keeps a list of Vaults added
/// by hand for the cases where multicast discovery doesn't reach them. Discovery is best-effort:
/// if it fails to start, the hand-added list still works.
/// </summary>
public sealed class PeerDiscovery : IDisposable
{
    /// <summary>The DNS-SD service name every Vault advertises.</summary>
    public const string ServiceType = "_gameaccountant._tcp";

    private const string NodeProperty = "node";
    /// <summary>
    /// Six query intervals: a LAN peer not heard from in three minutes is dropped by Poll.
    /// </summary>
    private static readonly TimeSpan PeerLifetime = TimeSpan.FromMinutes(3);
    private static readonly TimeSpan QueryInterval = TimeSpan.FromSeconds(30);

    private readonly Guid _nodeId;
    private readonly int _port;
    private readonly string _peerFilePath;

    /// <summary>
    /// Keyed by the node id from the TXT record, so one Vault reached at several addresses stays
    /// one entry.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Peer> _lanPeers = new();
    private readonly System.Threading.Lock _manualGate = new();
    /// <summary>
    /// Replaced whole under _manualGate and never changed in place, so a copy taken under the lock
    /// stays consistent.
    /// </summary>
    private List<Peer> _manualPeers = new();

    private ServiceDiscovery? _discovery;
    private ServiceProfile? _profile;
    private Timer? _timer;
    private bool _disposed;

    /// <summary>The Vaults currently advertising themselves. Changes are delivered on a
    /// background thread — marshal before touching UI.</summary>
    public event EventHandler? PeersChanged;

    public PeerDiscovery(Guid nodeId, int port, string directory)
    {
        _nodeId = nodeId;
        _port = port;
        _peerFilePath = Path.Combine(directory, "peers.txt");
    }

    /// <summary>Snapshot of the visible peers — discovered, then hand-added ones not already
    /// seen on the LAN at the same host and port.</summary>
    public IReadOnlyList<Peer> Peers
    {
        get
        {
            var discovered = _lanPeers.Values.ToList();

            List<Peer> manual;
            lock (_manualGate) manual = _manualPeers.ToList();

            var peers = discovered.ToList();
            // A hand-added entry is hidden only when a discovered peer on the same port lists that
            // exact host, ignoring case. A name typed by hand does not match a peer known only by
            // its IP addresses.
            peers.AddRange(manual.Where(m => !discovered.Any(d =>
                d.Port == m.Port && d.Hosts.Contains(m.Host, StringComparer.OrdinalIgnoreCase))));
            return peers;
        }
    }

    public void Start()
    {
        // Loaded before discovery starts, so hand-added peers still work if the rest of this
        // method fails.
        ReloadManualPeers();
        try
        {
            // The instance name carries the node id in "N" form. OnInstanceShutdown finds the peer
            // by that substring.
            _profile = new ServiceProfile(
                $"GameAccountant-{_nodeId:N}",
                ServiceType,
                (ushort)_port);

            // Read back in OnInstanceDiscovered as "node=<guid>" to identify the peer and skip our
            // own echo.
            _profile.AddProperty(NodeProperty, _nodeId.ToString());

            _discovery = new ServiceDiscovery();
            _discovery.ServiceInstanceDiscovered += OnInstanceDiscovered;
            _discovery.ServiceInstanceShutdown += OnInstanceShutdown;

            _discovery.Advertise(_profile);
            _discovery.Announce(_profile);

            // Queries once now, so peers show up before the first timer tick 30 seconds later.
            _discovery.QueryServiceInstances(ServiceType);
            _timer = new Timer(
                _ =>
                {
                    Poll();
                },
                null, QueryInterval, QueryInterval);
        }
        catch (Exception)
        {
            // The fallback paths don't depend on this; never let discovery keep the app from running.
            Stop();
        }

        // Raised even when discovery failed, so listeners still get the hand-added peers.
        PeersChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Prunes peers that have stopped answering and re-queries for new ones. Called on a
    /// timer.</summary>
    private void Poll()
    {
        // Reloaded every tick, so edits made to peers.txt directly show up within one interval.
        ReloadManualPeers();

        var changed = false;
        var cutoff = DateTime.UtcNow - PeerLifetime;
        // Enumerating a ConcurrentDictionary tolerates concurrent adds and removes. A false
        // TryRemove means another thread already removed the entry, so that removal raises no
        // event here.
        foreach (var (id, peer) in _lanPeers)
        {
            if (peer.LastSeenUtc < cutoff && _lanPeers.TryRemove(id, out _))
                changed = true;
        }

        // A failed query is dropped and retried on the next tick.
        try { _discovery?.QueryServiceInstances(ServiceType); }
        catch (Exception) { }

        if (changed) PeersChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnInstanceDiscovered(
        object? sender,
        ServiceInstanceDiscoveryEventArgs e)
    {
        try
        {
            // SRV, TXT and address records may arrive in either section.
            var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();

            var srv = records.OfType<SRVRecord>()
                .FirstOrDefault(r => r.Name == e.ServiceInstanceName);

            var text = records.OfType<TXTRecord>()
                .FirstOrDefault(r => r.Name == e.ServiceInstanceName);

            // Both are needed: SRV gives the port and target host, and TXT gives the node id.
            if (srv == null || text == null)
                return;

            // Instances with a missing or malformed node id are ignored, and so is our own
            // advertisement.
            if (!Guid.TryParse(
                    text.Strings
                        .Select(s => s.Split('=', 2))
                        .Where(parts => parts.Length == 2 && parts[0] == NodeProperty)
                        .Select(parts => parts[1])
                        .FirstOrDefault(),
                    out var nodeId) ||
                nodeId == _nodeId)
                return;

            // Only address records for the SRV target count. IPv4 and IPv6 are both kept.
            var announced = records
                .Where(r => r.Name == srv.Target)
                .Select(r => r switch
                {
                    ARecord a => a.Address.ToString(),
                    AAAARecord aaaa => aaaa.Address.ToString(),
                    _ => null,
                })
                .Where(a => a != null)
                .Select(a => a!)
                .ToList();

            // No address records came along: fall back to the advertised host name.
            if (announced.Count == 0)
                announced.Add(srv.Target.ToString());

            // Only a new peer, a new address or a port change raises the event. A refresh that
            // just moves LastSeenUtc does not.
            bool changed = false;
            _lanPeers.AddOrUpdate(nodeId,
                _ =>
                {
                    changed = true;
                    return new Peer(nodeId, announced, srv.Port, PeerSource.Lan, DateTime.UtcNow);
                },
                (_, existing) =>
                {
                    // Addresses only accumulate. One that is no longer announced stays until the
                    // peer expires or shuts down.
                    var hosts = existing.Hosts.ToList();
                    foreach (var addr in announced.Where(h =>
                        !hosts.Contains(h, StringComparer.OrdinalIgnoreCase)))
                    {
                        hosts.Add(addr);
                        changed = true;
                    }
                    changed |= existing.Port != srv.Port;
                    return existing with
                    {
                        Hosts = hosts, Port = srv.Port, LastSeenUtc = DateTime.UtcNow
                    };
                });

            if (changed) PeersChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
            // Malformed or unrelated mDNS traffic — never crash the app over it
        }
    }

    private void OnInstanceShutdown(
        object? sender,
        ServiceInstanceShutdownEventArgs e)
    {
        var name = e.ServiceInstanceName.ToString();

        foreach (var (id, _) in _lanPeers)
        {
            // Instance names embed the "N"-form id (see Start), so a substring match identifies
            // the peer.
            if (name.Contains(id.ToString("N"), StringComparison.OrdinalIgnoreCase) &&
                _lanPeers.TryRemove(id, out _))
            {
                PeersChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Adds a Vault by hand — one that is reachable but doesn't advertise. Remembered
    /// on this device only. Accepts <c>host:port</c> or a bare host; false when the file can't
    /// be written.</summary>
    public bool AddManualPeer(string host, int port)
    {
        host = host.Trim();
        if (host.Length == 0) return false;

        // A trailing :port overrides the given port. A bare IPv6 address has none.
        var colon = host.LastIndexOf(':');
        if (colon > 0 && Uri.CheckHostName(host) != UriHostNameType.IPv6
            && int.TryParse(host[(colon + 1)..], out var typedPort))
        {
            port = typedPort;
            host = host[..colon];
        }

        try
        {
            var lines = File.Exists(_peerFilePath) ? File.ReadAllLines(_peerFilePath).ToList() : [];
            // The default port is written as a bare host, and Parse reads it back the same way.
            var entry = port == SyncService.DefaultPort ? host : $"{host}:{port}";
            // Compares parsed values, so "host" and "host:<default port>" are the same entry. The
            // file is only rewritten when the entry is new.
            if (!lines.Any(line => Parse(line) is var (h, p)
                && string.Equals(h, host, StringComparison.OrdinalIgnoreCase) && p == port))
            {
                lines.Add(entry);
                File.WriteAllLines(_peerFilePath, lines);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }

        // Reloads so Peers reflects the change and listeners get the event.
        ReloadManualPeers();
        return true;
    }

    /// <summary>Removes a hand-added Vault. True when it isn't in the file any more.</summary>
    public bool RemoveManualPeer(string host, int port)
    {
        try
        {
            // No file means nothing to remove, which counts as success.
            if (!File.Exists(_peerFilePath)) return true;
            // Blank and comment lines are kept. Every matching line goes, duplicates included.
            var kept = File.ReadAllLines(_peerFilePath)
                .Where(line => Parse(line) is not { } v
                    || !(string.Equals(v.Host, host, StringComparison.OrdinalIgnoreCase) && v.Port == port))
                .ToList();
            File.WriteAllLines(_peerFilePath, kept);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }

        ReloadManualPeers();
        return true;
    }

    /// <summary>One line of the peer file: a host, optionally followed by <c>:port</c>; blank
    /// lines and <c>#</c> comments are skipped. A bare host (a bare IPv6 address too), or a port
    /// that isn't a number, means the default port.</summary>
    private static (string Host, int Port)? Parse(string line)
    {
        var trimmed = line.Trim();
        if (trimmed.Length == 0 || trimmed.StartsWith('#')) return null;

        // A bare IPv6 address has no port. Otherwise "::1" would split at its last colon.
        var colon = Uri.CheckHostName(trimmed) == UriHostNameType.IPv6 ? -1 : trimmed.LastIndexOf(':');
        var host = colon < 0 ? trimmed : trimmed[..colon];
        // "host:7000" gives ("host", 7000). "host:x" gives ("host", default port).
        var port = colon < 0 ? SyncService.DefaultPort : int.TryParse(trimmed[(colon + 1)..], out var typed) ? typed : SyncService.DefaultPort;

        // A line like ":7000" leaves an empty host and is skipped.
        if (host.Length != 0)
            return (host, port);

        return null;
    }

    private void ReloadManualPeers()
    {
        var parsed = new List<Peer>();
        try
        {
            if (File.Exists(_peerFilePath))
            {
                foreach (var line in File.ReadAllLines(_peerFilePath))
                {
                    if (Parse(line) is { } value)
                        parsed.Add(new Peer(null, [value.Host], value.Port, PeerSource.Manual, DateTime.UtcNow));
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // On a read failure the previous list stays and no event is raised.
            return;
        }

        bool changed;
        lock (_manualGate)
        {
            // Reloaded on every poll, so only raise the event on an actual difference.
            changed = !parsed.Select(p => $"{p.Host}:{p.Port}")
                .SequenceEqual(_manualPeers.Select(p => $"{p.Host}:{p.Port}"));
            _manualPeers = parsed;
        }

        if (changed) PeersChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Stop()
    {
        // The timer stops first so Poll doesn't start another query against a discovery being torn
        // down.
        _timer?.Dispose();
        _timer = null;

        if (_discovery != null)
        {
            // Unsubscribing before Dispose keeps late events out of the handlers.
            _discovery.ServiceInstanceDiscovered -= OnInstanceDiscovered;
            _discovery.ServiceInstanceShutdown -= OnInstanceShutdown;

            // Unadvertise ends exactly what Advertise began.
            try { if (_profile != null) _discovery.Unadvertise(_profile); }
            catch (Exception) { /* shutting down anyway */ }

            _discovery.Dispose();
            _discovery = null;
        }

        _profile = null;
    }

    public void Dispose()
    {
        // Idempotent. Stop also runs from Start's failure path and tolerates already-cleared
        // fields.
        if (_disposed) return;
        _disposed = true;
        Stop();
    }
}
