namespace PelreNor.Sync;

/// <summary>
/// One way to reach another node.
///
/// <list type="bullet">
/// <item><see cref="Hosts"/> - the addresses this peer was seen at. A manual peer carries one;
/// an mDNS answer carries every address it published - an IPv4 path and an IPv6 path are all one
/// node.</item>
/// <item><see cref="NodeId"/> - who the peer claims to be. Null is a legal state: a manual peer
/// that has never answered an identity query has no known id yet.</item>
/// </list>
/// </summary>
public sealed record Peer(
    Guid? NodeId,
    IReadOnlyList<string> Hosts,
    int Port,
    PeerSource Source,
    DateTime LastSeenUtc)
{
    /// <summary>The first address. Empty when none.</summary>
    public string Host => Hosts.Count > 0 ? Hosts[0] : string.Empty;

    /// <summary>
    /// What a listing or a log line calls this peer: its id when it has one, and its first address
    /// with a count of the others.
    /// </summary>
    public string Display
    {
        get
        {
            // Example: hosts h1, h2 and h3 on port 5000 give "h1:5000 (+2 more)". With no hosts,
            // only the port is shown.
            var where = Hosts.Count switch
            {
                0 => $"port {Port}",
                1 => $"{Hosts[0]}:{Port}",
                _ => $"{Hosts[0]}:{Port} (+{Hosts.Count - 1} more)",
            };
            // With an id this becomes "{id} (h1:5000)". A peer with no id yet shows just its
            // address.
            return NodeId is { } id ? $"{id} ({where})" : where;
        }
    }
}
