/*
 * Seeds a fixed catalogue of magic items and their matching available items into the database,
 * inserting only the rows whose ids are not already there. EnsureAll reads the existing ids of
 * both tables, compares them with the two static arrays, and adds what is missing in two saves,
 * magic items first. The private Guid fields tie the arrays together: each entry in Items points
 * back at an entry in All through MagicItemId, and paired ids share the same last digits.
 */
using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.SeedData;

/// <summary>
/// The magic items that ship with every campaign — not what any character may
/// own, which is the table of <see cref="AvailableItem"/>.
///
/// <para>
/// Each id is hand-rolled, fixed and readable (b0000000-0000-…). They have to
/// be: seeds re-run on every startup and must not duplicate what is already
/// there, so a fresh Guid on each run would put a new copy of every item into
/// the database on every boot.
/// Guid.CreateVersion7 would not do here, because its leading bytes come from
/// the clock.
/// </para>
/// </summary>
public static class MagicItemSeedData
{
    /// <summary>
    /// Once every id exists, a repeat call inserts nothing, which is what lets it run on each
    /// startup. It never updates rows, so editing a description, weight or charge count here leaves
    /// rows that were seeded earlier unchanged.
    /// </summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // Both tables, because a magic item's twin does not have to exist: a
        // campaign that seeded items by hand has AvailableItem rows with no
        // MagicItemId, and the reverse is as reachable. Seed only what is missing.
        var haveMagic = db.MagicItems.IgnoreQueryFilters().Select(m => m.Id).ToHashSet();
        // IgnoreQueryFilters on both reads also counts rows that a global query filter would hide.
        // Without it, such a row would look missing, and the insert would carry an id the table
        // already holds. Each read loads every id in its table, not only the seeded ones.
        var haveItems = db.AvailableItems.IgnoreQueryFilters().Select(i => i.Id).ToHashSet();

        // All and Items are compared separately. For example, if all 12 magic items are present
        // and only the item ending in 05 is absent, missingMagic is empty and missingItems holds
        // just the Driftglobe row. The first AddRange then adds nothing.
        var missingMagic = All.Where(m => !haveMagic.Contains(m.Id)).ToArray();
        var missingItems = Items.Where(i => !haveItems.Contains(i.Id)).ToArray();
        // On a database that was seeded before, both arrays come back empty and the method returns
        // without touching the context.
        if (missingMagic.Length == 0 && missingItems.Length == 0)
            return;

        // Magic items get their own SaveChanges before the available items that reference them
        // through MagicItemId are added. This means every MagicItemId in the second batch names a
        // row already written, even when a magic item and its twin are both missing.
        db.MagicItems.AddRange(missingMagic);
        db.SaveChanges();
        db.AvailableItems.AddRange(missingItems);
        db.SaveChanges();
    }

    /// <summary>
    /// The last two hex digits run from 01 to 0c, giving twelve ids, one for each entry in All. The
    /// matching Items entries use the same digits under an id starting with c. If an id here is
    /// changed after a database has been seeded, it counts as a new row: the old one stays and a
    /// second copy is inserted.
    /// </summary>
    private static readonly Guid BagOfHolding   = Guid.Parse("b0000000-0000-0000-0000-000000000001");
    private static readonly Guid BootsOfElvenkind = Guid.Parse("b0000000-0000-0000-0000-000000000002");
    private static readonly Guid BracersOfArchery = Guid.Parse("b0000000-0000-0000-0000-000000000003");
    private static readonly Guid CloakOfProtection = Guid.Parse("b0000000-0000-0000-0000-000000000004");
    private static readonly Guid DriftglobeId     = Guid.Parse("b0000000-0000-0000-0000-000000000005");
    private static readonly Guid GauntletsOfOgrePower = Guid.Parse("b0000000-0000-0000-0000-000000000006");
    private static readonly Guid ImmovableRod     = Guid.Parse("b0000000-0000-0000-0000-000000000007");
    private static readonly Guid PotionOfGreaterHealing = Guid.Parse("b0000000-0000-0000-0000-000000000008");
    private static readonly Guid RingOfProtection = Guid.Parse("b0000000-0000-0000-0000-000000000009");
    /// <summary>
    /// 0a is hexadecimal, so this is the tenth id and follows the one ending in 09.
    /// </summary>
    private static readonly Guid StaffOfHealing   = Guid.Parse("b0000000-0000-0000-0000-00000000000a");
    private static readonly Guid WandOfMagicMissiles = Guid.Parse("b0000000-0000-0000-0000-00000000000b");
    /// <summary>
    /// The Items entry for this id has Weight 0 and a name meant to be replaced with whichever
    /// weapon it is.
    /// </summary>
    private static readonly Guid WeaponPlusOne    = Guid.Parse("b0000000-0000-0000-0000-00000000000c");

    /// <summary>
    /// Every entry here and in Items belongs to Campaign.SrdId. The names shown to players are on
    /// the Items rows, while these entries hold category, rarity, attunement, charges and rules
    /// text. Only the staff and the wand set Charges and Recharge, and only the staff sets an
    /// AttunementCondition. Adding an item needs a new Guid field, an entry here and a matching
    /// entry in Items; otherwise the new item has no counterpart in the other table.
    /// </summary>
    public static readonly MagicItem[] All =
    [
        new() { Id = BagOfHolding, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            Properties = "Holds far more than its size allows and weighs the same whatever is inside. Overload it or pierce it and the contents are lost." },
        new() { Id = BootsOfElvenkind, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            Properties = "Your steps make no sound, whatever you walk on, and moving quietly comes easily." },
        new() { Id = BracersOfArchery, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            RequiresAttunement = true,
            Properties = "You are proficient with longbows and shortbows, and they deal a little more damage in your hands." },
        new() { Id = CloakOfProtection, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            RequiresAttunement = true, Properties = "A bonus to armour class and to every saving throw while worn." },
        new() { Id = DriftglobeId, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            Properties = "A small glass sphere that lights on command and will float along after you, leaving your hands free." },
        new() { Id = GauntletsOfOgrePower, CampaignId = Campaign.SrdId, Category = "Wondrous Item", Rarity = "Uncommon",
            RequiresAttunement = true,
            Properties = "Your Strength counts as 19 while you wear them, and does nothing at all if it is already higher." },
        new() { Id = ImmovableRod, CampaignId = Campaign.SrdId, Category = "Rod", Rarity = "Uncommon",
            Properties = "Press the button and it stays exactly where it is, holding up to 8,000 pounds, until the button is pressed again." },
        new() { Id = PotionOfGreaterHealing, CampaignId = Campaign.SrdId, Category = "Potion", Rarity = "Uncommon",
            Properties = "Drink it and recover 4d4 + 4 hit points." },
        new() { Id = RingOfProtection, CampaignId = Campaign.SrdId, Category = "Ring", Rarity = "Rare",
            RequiresAttunement = true, Properties = "A bonus to armour class and to every saving throw while worn." },
        new() { Id = StaffOfHealing, CampaignId = Campaign.SrdId, Category = "Staff", Rarity = "Rare",
            RequiresAttunement = true, AttunementCondition = "by a bard, cleric, or druid",
            Charges = 10, Recharge = "1d6 + 4 daily at dawn",
            Properties = "Spend charges to heal wounds, cure ailments, or restore someone to their feet. Spend the last one and the staff may crumble." },
        new() { Id = WandOfMagicMissiles, CampaignId = Campaign.SrdId, Category = "Wand", Rarity = "Uncommon",
            Charges = 7, Recharge = "1d6 + 1 daily at dawn",
            Properties = "Spend a charge to throw darts of force that strike without fail; spend more for more darts. Spend the last one and the wand may crumble." },
        new() { Id = WeaponPlusOne, CampaignId = Campaign.SrdId, Category = "Weapon", Rarity = "Uncommon",
            Properties = "A bonus of +1 to attack and damage rolls made with it." },
    ];

    /// <summary>
    /// Hand these out and they stop being cardboard — each carries back the
    /// magic item it was built from, so its properties, charges and
    /// attunement travel with it.
    /// </summary>
    public static readonly AvailableItem[] Items =
    [
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000001"), CampaignId = Campaign.SrdId,
            Name = "Bag of Holding", Description = "A bag with rather more inside it than outside.", Weight = 15,
            MagicItemId = BagOfHolding },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000002"), CampaignId = Campaign.SrdId,
            Name = "Boots of Elvenkind", Description = "Soft boots that make no sound.", Weight = 1,
            MagicItemId = BootsOfElvenkind },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000003"), CampaignId = Campaign.SrdId,
            Name = "Bracers of Archery", Description = "Worn on the forearms by anyone who draws a bow.", Weight = 1,
            MagicItemId = BracersOfArchery },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000004"), CampaignId = Campaign.SrdId,
            Name = "Cloak of Protection", Description = "A plain enough cloak until something is thrown at you.", Weight = 1,
            MagicItemId = CloakOfProtection },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000005"), CampaignId = Campaign.SrdId,
            Name = "Driftglobe", Description = "A glass sphere the size of a fist.", Weight = 1,
            MagicItemId = DriftglobeId },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000006"), CampaignId = Campaign.SrdId,
            Name = "Gauntlets of Ogre Power", Description = "Heavy leather gloves with iron studs.", Weight = 2,
            MagicItemId = GauntletsOfOgrePower },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000007"), CampaignId = Campaign.SrdId,
            Name = "Immovable Rod", Description = "A flat iron rod with a button at one end.", Weight = 2,
            MagicItemId = ImmovableRod },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000008"), CampaignId = Campaign.SrdId,
            Name = "Potion of Healing (Greater)", Description = "A red liquid that glimmers when agitated.", Weight = 0.5,
            MagicItemId = PotionOfGreaterHealing },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-000000000009"), CampaignId = Campaign.SrdId,
            Name = "Ring of Protection", Description = "A plain band that turns aside more than it should.", Weight = 0,
            MagicItemId = RingOfProtection },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-00000000000a"), CampaignId = Campaign.SrdId,
            Name = "Staff of Healing", Description = "A length of pale wood, warm to hold.", Weight = 4,
            MagicItemId = StaffOfHealing },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-00000000000b"), CampaignId = Campaign.SrdId,
            Name = "Wand of Magic Missiles", Description = "A short wand, notched along its length.", Weight = 1,
            MagicItemId = WandOfMagicMissiles },
        new() { Id = Guid.Parse("c0000000-0000-0000-0000-00000000000c"), CampaignId = Campaign.SrdId,
            Name = "Weapon, +1", Description = "Any weapon, made better than it was. Rename it for whichever one this is.", Weight = 0,
            MagicItemId = WeaponPlusOne },
    ];
}
