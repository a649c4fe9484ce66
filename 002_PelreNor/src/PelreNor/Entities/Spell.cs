namespace PelreNor.Entities;

/// <summary>
/// One spell of the library. Characters know spells through <see cref="KnownSpell"/>.
/// </summary>
public class Spell : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    /// <summary>
    /// CampaignId ties the spell to one campaign through ICampaignScoped.
    /// </summary>
    public Guid CampaignId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Level { get; set; }
    /// <summary>The classes that have it, comma-joined: "Druid, Sorcerer, Wizard".</summary>
    public string Classes { get; set; } = string.Empty;
    /// <summary>
    /// RollPlanConversion copies Summary into the Description of the roll definition it builds for
    /// a known spell.
    /// </summary>
    public string Summary { get; set; } = string.Empty;
    public string Range { get; set; } = string.Empty;
    public string CastingTime { get; set; } = string.Empty;
    public string Duration { get; set; } = string.Empty;
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
