/*
 * Checks the library calls that no Vault command reaches. Pure helpers are checked with literal
 * inputs: hit points, money text, magic item text and counter categories. The stock actor and
 * inventory counter calls each get a fresh `TempSave`, opened as a `GameAccountantDbContext`, so
 * seeded rows can be changed, saved and queried without affecting other tests. `Stack` adds an
 * unsaved inventory row for one seeded character, and the counter calls are then run against it.
 */
using Microsoft.EntityFrameworkCore;
using PelreNor;
using PelreNor.Entities;
using PelreNor.Rolling;

namespace Tests;

/// <summary>The library calls no Vault command reaches: hit points, money words, stock actors, a
/// magic item's description, counted inventory and counter categories.</summary>
public class LibraryCallsTests
{
    /// <summary>
    /// Ids the fresh seeded save is expected to hold: Boudicca's actor row and her Rages and
    /// Potions counters. `Track` is asserted to return exactly these counters rather than new ones.
    /// </summary>
    private static readonly Guid Boudicca = Guid.Parse("40000000-0000-0000-0000-000000000001");
    private static readonly Guid BoudiccaPotions = Guid.Parse("70000000-0000-0000-0000-000000000002");
    private static readonly Guid BoudiccaRages = Guid.Parse("70000000-0000-0000-0000-000000000001");

    [Fact]
    public void Temporary_hit_points_are_spent_first_and_never_healed()
    {
        // The maximum is 20 + 2 = 22, and every `Current` below is read against that figure.
        var hero = new Character { MaxHitPoints = 20, MaxHitPointsAdjust = 2, TempHitPoints = 5 };

        // Eight damage against five temporary points: the five are spent first and returned, three
        // reach `Damage`, and current becomes 22 − 3 = 19.
        Assert.Equal(5, HitPoints.Take(hero, 8));
        Assert.Equal((0, 3, 19), (hero.TempHitPoints, hero.Damage, HitPoints.Current(hero)));

        hero.TempHitPoints = 4;
        // With 4 temporary points a hit of 3 is absorbed whole, so `Damage` stays 3 and temporary
        // drops to 1. The heal of 10 then clears the 3 damage but leaves the temporary point
        // alone, and current is capped at 22.
        Assert.Equal(3, HitPoints.Take(hero, 3));
        HitPoints.Heal(hero, 10);
        Assert.Equal((1, 0, 22), (hero.TempHitPoints, hero.Damage, HitPoints.Current(hero)));

        // Negative amounts change nothing in either direction.
        Assert.Equal(0, HitPoints.Take(hero, -4));
        HitPoints.Heal(hero, -4);
        Assert.Equal((1, 0), (hero.TempHitPoints, hero.Damage));

        // An actor that is not a character has no temporary hit points; current stops at zero.
        var wolf = new Actor { MaxHitPoints = 11 };
        Assert.Equal(0, HitPoints.Take(wolf, 15));
        Assert.Equal((15, 0), (wolf.Damage, HitPoints.Current(wolf)));
    }

    [Fact]
    public void DamageFor_is_clamped_between_none_and_the_maximum()
    {
        var hero = new Character { MaxHitPoints = 20, MaxHitPointsAdjust = 2 };

        // Asks for the damage that leaves a given current: 22 − 15 = 7. A negative current is held
        // to the full 22 of damage, and a current above the maximum is held to none.
        Assert.Equal(7, HitPoints.DamageFor(hero, 15));
        Assert.Equal(22, HitPoints.DamageFor(hero, -5));
        Assert.Equal(0, HitPoints.DamageFor(hero, 30));
    }

    [Fact]
    public void Hurt_is_under_half_and_critical_under_a_quarter()
    {
        // The bands are exclusive: 0.25 counts as hurt, not critical, and 0.24 counts as critical,
        // no longer hurt.
        Assert.False(HitPoints.IsHurt(0.5));
        Assert.True(HitPoints.IsHurt(0.49));
        Assert.True(HitPoints.IsHurt(0.25));
        Assert.False(HitPoints.IsCritical(0.25));
        Assert.True(HitPoints.IsCritical(0.24));
        Assert.False(HitPoints.IsHurt(0.24));
    }

    [Fact]
    public void ItemMoney_says_and_reads_the_same_words()
    {
        // Amounts are copper at 100 per gold and 10 per silver: 5870 is 58 gp 7 sp, and units with
        // a zero count are left out. A negative amount carries one leading sign, and zero prints
        // as a dash.
        Assert.Equal("58 gp 7 sp", ItemMoney.Format(5870));
        Assert.Equal("1 gp 5 cp", ItemMoney.Format(105));
        Assert.Equal("-2 gp 3 cp", ItemMoney.Format(-203));
        Assert.Equal("—", ItemMoney.Format(0));

        // Every formatted amount, including 9, which prints as copper alone, must parse back to
        // the same value.
        foreach (var copper in new[] { 5870, 105, -203, 0, 9 })
        {
            Assert.True(ItemMoney.TryParse(ItemMoney.Format(copper), out var back));
            Assert.Equal(copper, back);
        }

        // Parsing takes single-letter units, abbreviations or full words, with or without spaces.
        // A bare number is gold (3 → 300), and a lone dash is 0.
        foreach (var (text, copper) in new[] { ("4s3c", 43), ("4 sp 3 cp", 43), ("2 gold 1 silver", 210), ("3", 300), ("-1g", -100), ("-", 0) })
        {
            Assert.True(ItemMoney.TryParse(text, out var value), text);
            Assert.Equal(copper, value);
        }
    }

    [Fact]
    public void ItemMoney_refuses_unreadable_text()
    {
        // Refusals cover unknown units, extra words before or after the amount, a unit with no
        // number, blank text, and amounts whose copper would overflow an int (50,000,000 gp is
        // 5,000,000,000 cp). A refused parse must still leave the output at 0.
        foreach (var text in new[] { "lots", "", "   ", "5 bananas", "about 5 gp", "5 gp or so", "gp", "99999999999 gp", "50000000 gp" })
        {
            Assert.False(ItemMoney.TryParse(text, out var copper), text);
            Assert.Equal(0, copper);
        }
    }

    [Fact]
    public void MagicItemText_describes_rarity_attunement_charges_and_curse()
    {
        // A default `MagicItem` reads as "Uncommon Wondrous Item". Attunement with its condition,
        // charges and a curse are added as separate pieces joined by a spaced middle dot.
        Assert.Equal("Uncommon Wondrous Item", MagicItemText.Describe(new MagicItem()));
        Assert.Equal("Rare Staff  ·  attunement by a bard, cleric, or druid  ·  10 charges",
            MagicItemText.Describe(new MagicItem { Rarity = "Rare", Category = "Staff", RequiresAttunement = true, AttunementCondition = "by a bard, cleric, or druid", Charges = 10 }));
        Assert.Equal("Uncommon Ring  ·  attunement  ·  cursed",
            MagicItemText.Describe(new MagicItem { Category = "Ring", RequiresAttunement = true, IsCursed = true }));
    }

    [Fact]
    public void CounterCategories_classify_by_word_start_in_the_label()
    {
        // Case and surrounding spaces don't matter, and a hyphen counts as a word break, as in
        // "Greater-Heal Potion".
        foreach (var label in new[] { "Hit Dice Available", "death saves", "Potions", " potions ", "Potion of Healing", "Greater-Heal Potion" })
            Assert.Equal("Health", CounterCategories.Classify(label));
        // "Potion of Climbing" is expected in AtEase, unlike "Potion of Healing", so the label's
        // first word alone does not decide the category.
        foreach (var label in new[] { "Potion of Climbing", "Iron Rations" })
            Assert.Equal("AtEase", CounterCategories.Classify(label));
        // "Superpotion" and "Operations" hold "potion" only inside a word, so they are not classed
        // as Health.
        foreach (var label in new[] { "Rages Available", "Superpotion", "Operations", "Arrows" })
            Assert.Equal("Combat", CounterCategories.Classify(label));
    }

    [Fact]
    public void StockActors_gives_each_campaign_an_inactive_Party_and_Game_Master()
    {
        using var save = new TempSave();
        using var db = save.Open();

        var party = StockActors.PartyFor(db, Campaign.SundayId);
        var gameMaster = StockActors.GameMasterFor(db, Campaign.SundayId);

        // The `??` fallbacks turn a missing row into a failed equality rather than a null
        // dereference.
        Assert.Equal(("Party", Campaign.SundayId, false), (party?.Name, party?.CampaignId ?? default, party?.IsActive ?? true));
        Assert.Equal(("Game Master", Campaign.SundayId, false), (gameMaster?.Name, gameMaster?.CampaignId ?? default, gameMaster?.IsActive ?? true));
        // The SRD campaign is expected to have no stock actors at all.
        Assert.Null(StockActors.PartyFor(db, Campaign.SrdId));
    }

    [Fact]
    public void StockActors_EnsureAll_finds_a_renamed_row_keeps_a_deleted_one_and_restores_a_missing_one()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var party = StockActors.PartyFor(db, Campaign.SundayId)!;
        var gameMaster = StockActors.GameMasterFor(db, Campaign.SundayId)!;
        // `IgnoreQueryFilters` switches off EF Core's global filters, so this lookup and the
        // counts below include soft-deleted rows.
        var wednesdayParty = db.Actors.IgnoreQueryFilters().Single(a => a.Id == Guid.Parse("b2000000-0000-0000-0000-000000000002"));
        // Three changes are saved together: the Party is renamed, the Game Master is soft-deleted
        // through `DeletedUtc`, and another campaign's Party is removed outright.
        party.Name = "The Crew";
        gameMaster.DeletedUtc = DateTime.UtcNow;
        db.Actors.Remove(wednesdayParty);
        db.SaveChanges();
        var actors = db.Actors.IgnoreQueryFilters().Count();

        StockActors.EnsureAll(db);

        // Only the removed row comes back, under its old id and the name "Party". The renamed
        // Party is still found and keeps its new name, and the soft-deleted Game Master stays
        // hidden rather than being replaced.
        Assert.Equal(actors + 1, db.Actors.IgnoreQueryFilters().Count());
        Assert.Equal("The Crew", StockActors.PartyFor(db, Campaign.SundayId)?.Name);
        Assert.Null(StockActors.GameMasterFor(db, Campaign.SundayId));
        Assert.NotNull(db.Actors.IgnoreQueryFilters().SingleOrDefault(a => a.Id == wednesdayParty.Id && a.Name == "Party"));
    }

    [Fact]
    public void InventoryCounters_Untrack_keeps_the_counters_count_and_retires_it()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var item = Stack(db, "Potions", 5);
        // The counter's count is changed after tracking so the test can see which side `Untrack`
        // copies from.
        var counter = InventoryCounters.Track(db, item);
        counter.Count = 1;

        InventoryCounters.Untrack(db, item);

        // `Untrack` copies the counter's 1 back over the item's 5, clears the link and
        // soft-deletes the counter.
        Assert.Equal((1, (Guid?)null), (item.Count, item.CounterId));
        Assert.NotNull(counter.DeletedUtc);
    }

    [Fact]
    public void InventoryCounters_Track_adopts_a_live_counter_revives_a_retired_one_or_makes_one()
    {
        using var save = new TempSave();
        using var db = save.Open();
        // Rages is retired first, so `Track` has a soft-deleted counter to revive.
        db.Counters.Single(c => c.Id == BoudiccaRages).DeletedUtc = DateTime.UtcNow;
        db.SaveChanges();

        var potions = Stack(db, "Potions", 5);
        // The seeded Potions counter is live with a count of 2. `Track` adopts it, and the item's
        // 5 gives way to the counter's 2.
        var live = InventoryCounters.Track(db, potions);
        Assert.Equal((BoudiccaPotions, 2, (Guid?)BoudiccaPotions), (live.Id, potions.Count, potions.CounterId));

        var rages = Stack(db, "Rages Available", 4);
        // The revived counter takes the item's count of 4 and loses its `DeletedUtc`.
        var retired = InventoryCounters.Track(db, rages);
        Assert.Equal((BoudiccaRages, 4, (DateTime?)null), (retired.Id, retired.Count, retired.DeletedUtc));

        var rations = Stack(db, "Iron Rations", 6);
        // No counter matches, so a new one is made for Boudicca with the item's label and count
        // and the AtEase tab. It stays Added until saved, and after `SaveChanges` the item's
        // `CounterId` points at it.
        var made = InventoryCounters.Track(db, rations);
        Assert.Equal((Boudicca, "Iron Rations", 6, "AtEase", EntityState.Added),
            (made.CharacterId, made.Label, made.Count, made.DisplayTab, db.Entry(made).State));
        db.SaveChanges();
        Assert.Equal(made.Id, db.ActorInventories.Single(i => i.Name == "Iron Rations").CounterId);
    }

    [Fact]
    public void InventoryCounters_Released_unlinks_entries_and_MatchCounter_follows_the_item()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var item = Stack(db, "Potions", 5);
        var counter = InventoryCounters.Track(db, item);
        db.SaveChanges();

        // `MatchCounter` pushes the item's count into its counter.
        item.Count = 7;
        InventoryCounters.MatchCounter(db, item);
        Assert.Equal(7, counter.Count);

        // `Released` runs the other way: the counter's 3 is copied into the item, and the link is
        // cleared.
        counter.Count = 3;
        InventoryCounters.Released(db, counter);
        Assert.Equal((3, (Guid?)null), (item.Count, item.CounterId));
    }

    /// <summary>A stack of Boudicca's, added to the save but not yet saved.</summary>
    private static ActorInventory Stack(GameAccountantDbContext db, string name, int count)
    {
        // The row stays Added until a test calls `SaveChanges`.
        var item = new ActorInventory { Id = Guid.NewGuid(), ActorId = Boudicca, Name = name, Count = count };
        db.ActorInventories.Add(item);
        return item;
    }
}
