using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// A campaign's known-item catalog: a plain, user-editable list of items with their weight and cost.
/// MagicItemId names the magic item a row stands for, when it is one.
/// </summary>
public class AvailableItem : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }

    [Required]
    public string Name { get; set; } = string.Empty;

    // An empty description is a valid description.
    public string Description { get; set; } = string.Empty;

    public double Weight { get; set; }
    /// <summary>
    /// Here these describe one catalog item, unlike ActorInventory, where they are stack totals.
    /// </summary>
    public int CostCopper { get; set; }
    /// <summary>
    /// null for ordinary items. Set only when this catalog row stands for a magic item.
    /// </summary>
    public Guid? MagicItemId { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
