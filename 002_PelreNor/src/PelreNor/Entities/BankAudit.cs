using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// One bank movement: one row per actor whose balance changed. Identifies who initiated it and when,
/// whether it was part of a transfer, and carries the changed actor's balance after the update.
/// </summary>
public class BankAudit : ISyncable
{
    public Guid Id { get; set; }
    public Guid ActorId { get; set; }
    public Guid CoinageId { get; set; }
    public int QuantityChange { get; set; }
    /// <summary>
    /// The actor's balance after QuantityChange was applied, so the prior balance is Balance −
    /// QuantityChange. For example, 50 after +20 means 30 before.
    /// </summary>
    public int Balance { get; set; }
    public bool IsTransfer { get; set; }
    public Guid InitiatedByActorId { get; set; }
    public DateTime TimestampUtc { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
