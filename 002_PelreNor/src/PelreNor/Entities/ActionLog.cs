using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// The time the action happened. UpdatedUtc is separate: it is the row's sync metadata, not the
/// action's time.
/// </summary>
public class ActionLog : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }
    public Guid CharacterId { get; set; }

    [Required]
    public string Weapon { get; set; } = string.Empty;

    public DateTime TimestampUtc { get; set; }

    [Required]
    public string ResultsText { get; set; } = string.Empty;

    // Markdown companion for the play log; empty when there is none.
    public string SummaryMarkdown { get; set; } = string.Empty;

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
