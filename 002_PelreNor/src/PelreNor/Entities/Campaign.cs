using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

/// <summary>
/// One sync-and-publish scope.
/// </summary>
/// <remarks>
/// Not ICampaignScoped: a campaign is its own scope.
/// </remarks>
public class Campaign : ISyncable
{
    // The seeded campaigns' well-known ids.
    public static readonly Guid SrdId = Guid.Parse("c0000000-0000-0000-0000-000000000001");
    /// <summary>
    /// Like SrdId, these fixed ids let code name seeded campaigns without reading them. Changing
    /// one leaves rows already seeded under the old id pointing at no campaign.
    /// </summary>
    public static readonly Guid SundayId = Guid.Parse("c0000000-0000-0000-0000-000000000002");
    public static readonly Guid WednesdayId = Guid.Parse("c0000000-0000-0000-0000-000000000003");
    public static readonly Guid BowlWarsId = Guid.Parse("c0000000-0000-0000-0000-000000000004");

    public Guid Id { get; set; }

    [Required]
    public string Name { get; set; } = string.Empty;

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
