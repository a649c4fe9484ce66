/*
 * Stores one creature's statistics for a campaign as a plain data entity: a required name, armor
 * class, hit points, damage, initiative bonus, two flags and sync metadata, with no behavior of
 * its own.
 */
using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// A creature's statistics within a campaign.
/// </summary>
public class Actor : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }

    [Required]
    public string Name { get; set; } = string.Empty;

    public int ArmorClass { get; set; }
    public int MaxHitPoints { get; set; }
    public int Damage { get; set; }
    public int InitiativeBonus { get; set; }
    public bool IsActive { get; set; }
    public bool IsTemplate { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
