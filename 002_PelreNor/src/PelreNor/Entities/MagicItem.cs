/*
 * Models a campaign's magic item, which defaults to an uncommon wondrous item, and builds a
 * one-line summary of it. Describe always starts with rarity and category. It adds attunement,
 * charges and curse only when each one applies, and joins the parts with a spaced dot.
 */
namespace PelreNor.Entities;

public class MagicItem : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }
    public string Category { get; set; } = "Wondrous Item";
    public string Rarity { get; set; } = "Uncommon";
    public bool RequiresAttunement { get; set; }
    public string AttunementCondition { get; set; } = string.Empty;
    public int Charges { get; set; }
    public string Recharge { get; set; } = string.Empty;
    public bool IsCursed { get; set; }
    public string Properties { get; set; } = string.Empty;
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}

public static class MagicItemText
{
    public static string Describe(MagicItem magic)
    {
        List<string> parts = [magic.Rarity + " " + magic.Category];

        if (magic.RequiresAttunement)
            parts.Add(magic.AttunementCondition.Length == 0 ? "attunement" : "attunement " + magic.AttunementCondition);
        // Zero or negative charges are left out. For example, a cursed rare ring with 3 charges
        // gives "Rare Ring  ·  3 charges  ·  cursed".
        if (magic.Charges > 0)
            parts.Add($"{magic.Charges} charges");
        if (magic.IsCursed)
            parts.Add("cursed");

        return string.Join("  ·  ", parts);
    }
}
