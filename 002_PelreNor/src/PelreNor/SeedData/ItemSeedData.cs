/*
 * Builds a fixed catalogue of adventuring gear as an in-memory array of AvailableItem records,
 * created once when the class is first used. Each record gets a hard-coded Id, is attached to the
 * campaign Campaign.SrdId, and carries a name, a weight, a price in copper and a short
 * description. Nothing here reads or writes a database. Callers just take the array as it stands,
 * so any seeding or lookup that relies on stable keys gets the same Ids on every run.
 */
using PelreNor.Entities;

namespace PelreNor.SeedData;

/// <summary>
/// The SRD catalogue of adventuring gear. One record per item, with its price in copper.
///
/// What an item costs to buy is a matter of where and who, and a GM simply lowers it; a
/// record's own price must mean something and stand as published, and is never changed.
/// </summary>
public static class ItemSeedData
{
    /// <summary>
    /// The collection expression creates the array in the order the entries are written, and the Id
    /// suffixes rise in that same order, from ...01 for Backpack to ...1f for Arrows, which makes
    /// 31 items. Bolts and Arrows sit at the end rather than in alphabetical place, so the list
    /// follows Id order, not name order. Every entry also sets CampaignId to the same
    /// Campaign.SrdId. Prices vary widely: Candle, Sack, Torch and Whetstone cost 1 copper each,
    /// and Potion of Healing costs 5000. Weight is a double, so fractions such as 0.25 for Piton
    /// and 0.0 for Candle and Ink are allowed.
    /// </summary>
    public static readonly AvailableItem[] All =
    [
        new()
        {
            // Only the trailing hex digits of each Id literal change. The tenth item is therefore
            // ...0a, not ...10, and a new item added after Arrows would take ...20. Two entries
            // with the same literal would give two records the same key, so each suffix must stay
            // unique. Guid.Parse throws a FormatException on a malformed string. Because this runs
            // inside a static field initializer, one bad literal makes the first use of
            // ItemSeedData fail with a TypeInitializationException, and every later use fails the
            // same way.
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000001"), CampaignId = Campaign.SrdId, Name = "Backpack", Weight = 5.0,
            CostCopper = 200, Description = "Holds a cubic foot of gear, or thirty pounds of it, and " +
                                            "leaves your hands free.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000002"), CampaignId = Campaign.SrdId, Name = "Bedroll", Weight = 7.0,
            CostCopper = 100, Description = "Sleeping rough is bearable with one and miserable without.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000003"), CampaignId = Campaign.SrdId, Name = "Blanket", Weight = 3.0,
            CostCopper = 50, Description = "Wool, warm, and the first thing anyone regrets leaving behind.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000004"), CampaignId = Campaign.SrdId, Name = "Caltrops", Weight = 2.0,
            CostCopper = 100,
            Description = "A bag of them covers a five-foot square and punishes anyone who walks through it.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000005"), CampaignId = Campaign.SrdId, Name = "Candle", Weight = 0.0,
            CostCopper = 1, Description = "Dim light for an hour, and no use at all in a wind.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000006"), CampaignId = Campaign.SrdId, Name = "Chain", Weight = 10.0,
            CostCopper = 500, Description = "Ten feet of it, strong enough to matter and heavy enough to notice.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000007"), CampaignId = Campaign.SrdId, Name = "Crowbar", Weight = 5.0,
            CostCopper = 200, Description = "Advantage on Strength checks where leverage is what is missing.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000008"), CampaignId = Campaign.SrdId, Name = "Grappling Hook", Weight = 4.0,
            CostCopper = 200, Description = "For getting up something, or across it.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000009"), CampaignId = Campaign.SrdId, Name = "Healer's Kit", Weight = 3.0,
            CostCopper = 500,
            Description = "Ten uses. Stabilises a dying creature with no check at all.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000a"), CampaignId = Campaign.SrdId, Name = "Hammer", Weight = 3.0,
            CostCopper = 100, Description = "For pitons, tent pegs, and things that will not sit still.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000b"), CampaignId = Campaign.SrdId, Name = "Ink", Weight = 0.0,
            CostCopper = 1000, Description = "A one-ounce bottle, black.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000c"), CampaignId = Campaign.SrdId, Name = "Lantern, Hooded", Weight = 2.0,
            CostCopper = 500,
            Description = "Bright light out to thirty feet, and the hood turns it down to a glow without " +
                          "putting it out.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000d"), CampaignId = Campaign.SrdId, Name = "Lock", Weight = 1.0,
            CostCopper = 1000, Description = "Opening it without the key wants thieves' tools and a good roll.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000e"), CampaignId = Campaign.SrdId, Name = "Mirror, Steel", Weight = 0.5,
            CostCopper = 500,
            Description = "For looking round corners, signalling, and not meeting anything's eye directly.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000000f"), CampaignId = Campaign.SrdId, Name = "Oil", Weight = 1.0,
            CostCopper = 10, Description = "A flask. Burns, and makes a floor treacherous.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000010"), CampaignId = Campaign.SrdId, Name = "Piton", Weight = 0.25,
            CostCopper = 5, Description = "Driven into rock, it holds a rope.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000011"), CampaignId = Campaign.SrdId, Name = "Pole", Weight = 7.0,
            CostCopper = 5,
            Description = "Ten feet of it. Worth more than a sword in the right corridor.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000012"), CampaignId = Campaign.SrdId, Name = "Potion of Healing", Weight = 0.5,
            CostCopper = 5000, Description = "Drink it and recover 2d4 + 2 hit points.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000013"), CampaignId = Campaign.SrdId, Name = "Rations", Weight = 2.0,
            CostCopper = 50, Description = "A day's dry food for one person.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000014"), CampaignId = Campaign.SrdId, Name = "Rope, Hempen", Weight = 10.0,
            CostCopper = 100, Description = "Fifty feet. Can be burst by a DC 17 Strength check.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000015"), CampaignId = Campaign.SrdId, Name = "Rope, Silk", Weight = 5.0,
            CostCopper = 1000, Description = "Fifty feet, and a quarter the weight of hemp.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000016"), CampaignId = Campaign.SrdId, Name = "Sack", Weight = 0.5,
            CostCopper = 1, Description = "Holds a cubic foot, or thirty pounds, and nothing about it is clever.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000017"), CampaignId = Campaign.SrdId, Name = "Shovel", Weight = 5.0,
            CostCopper = 200, Description = "For digging, and for the questions digging raises.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000018"), CampaignId = Campaign.SrdId, Name = "Tent", Weight = 20.0,
            CostCopper = 200, Description = "Two-person, and worth carrying if the weather turns.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-000000000019"), CampaignId = Campaign.SrdId, Name = "Thieves' Tools", Weight = 1.0,
            CostCopper = 2500, Description = "Picks and probes. Proficiency with them applies to locks and traps.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001a"), CampaignId = Campaign.SrdId, Name = "Tinderbox", Weight = 1.0,
            CostCopper = 50, Description = "Flint, steel and tinder. Lighting anything else takes a minute.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001b"), CampaignId = Campaign.SrdId, Name = "Torch", Weight = 1.0,
            CostCopper = 1, Description = "Bright light out to twenty feet for an hour, and a club that is on fire.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001c"), CampaignId = Campaign.SrdId, Name = "Waterskin", Weight = 5.0,
            CostCopper = 20, Description = "Holds four pints. Full, it is the weight given here.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001d"), CampaignId = Campaign.SrdId, Name = "Whetstone", Weight = 1.0,
            CostCopper = 1, Description = "Keeps an edge on what has been used all week.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001e"), CampaignId = Campaign.SrdId, Name = "Bolts", Weight = 1.5,
            CostCopper = 100, Description = "A case of twenty, for a crossbow.",
        },
        new()
        {
            Id = Guid.Parse("a0000000-0000-0000-0000-00000000001f"), CampaignId = Campaign.SrdId, Name = "Arrows", Weight = 1.0,
            CostCopper = 100, Description = "A quiver of twenty.",
        },
    ];
}
