namespace PelreNor.Entities;

/// <summary>
/// Entities belonging to a campaign. CampaignProfile itself is campaign-scoped but
/// doesn't implement this - its "campaign" would be the very row being exported.
/// </summary>
public interface ICampaignScoped
{
    /// <summary>
    /// The owning campaign. CampaignProfile rows don't carry one through this interface.
    /// </summary>
    Guid CampaignId { get; set; }
}
