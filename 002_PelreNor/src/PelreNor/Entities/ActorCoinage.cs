using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// Coinage quantities in one actor's own purse: one row per actor and coinage kind. Distinct from
/// ActorInventory on purpose: currency is a balance, not a stack of carried items.
/// </summary>
public class ActorCoinage : ISyncable
{
    public Guid Id { get; set; }
    public Guid ActorId { get; set; }
    public Guid CoinageId { get; set; }
    /// <summary>
    /// This is the purse's running balance for this coinage kind. The summary expects one row per
    /// ActorId and CoinageId pair.
    /// </summary>
    public int Quantity { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
