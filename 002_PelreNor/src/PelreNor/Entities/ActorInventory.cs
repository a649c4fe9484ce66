using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// One stack of inventory held by one actor. Weight and cost are this stack's totals; Count is how
/// many items the stack holds.
///
/// A stack may also be a magic item possession: MagicItemId links to a magic item, ChargesRemaining
/// tracks its current charges. CounterId optionally names a counter governing Count.
/// </summary>
public class ActorInventory : ISyncable
{
    public Guid Id { get; set; }
    public Guid ActorId { get; set; }

    [Required]
    public string Name { get; set; } = string.Empty;

    public double Weight { get; set; }
    /// <summary>
    /// Weight and CostCopper are totals for the whole stack, so one item's share is total divided
    /// by Count. For example, 30 copper with Count 3 is 10 each.
    /// </summary>
    public int CostCopper { get; set; }
    public int Count { get; set; }

    // Optional description text (Markdown), empty rather than null when a stack has none.
    public string Description { get; set; } = string.Empty;

    // The character's own plain-text notes on this stack, empty rather than null when there are none.
    public string Notes { get; set; } = string.Empty;

    // null when this stack is not magic, otherwise the linked magic item's id.
    public Guid? MagicItemId { get; set; }

    // Current charges, for a possession (MagicItemId set).
    public int ChargesRemaining { get; set; }

    // null when Count has no governing counter.
    public Guid? CounterId { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
