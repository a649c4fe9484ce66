using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

public class AppSettings : ISyncable
{
    public Guid Id { get; set; }

    /// <summary>
    /// Held apart from Campaign.Name, so the two properties are set independently.
    /// </summary>
    [Required]
    public string CampaignName { get; set; } = string.Empty;

    // For a campaign's settings row, the id of the campaign it belongs to.
    public Guid CampaignId { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
