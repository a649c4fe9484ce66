/*
 * A named attribute defined for one campaign, with short and long names, a display position and
 * the shared update, origin-node and nullable deletion fields.
 */
namespace PelreNor.Entities;

public class CampaignAttribute : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LongName { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
