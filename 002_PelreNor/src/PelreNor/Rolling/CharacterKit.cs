/*
 * For each character not marked deleted, adds whatever of a fixed kit is missing: main weapon and
 * utility actions, Advantage and Disadvantage toggles, a Potions counter with a potion bonus
 * action, and up to eight prepared low-level spells for the character's class. Each step first
 * checks for existing rows and adds nothing of its kind if it finds them. All additions stay in
 * the context's change tracker until the single SaveChanges at the end, after MatchJebbsOwnPage
 * has run.
 */
using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>
/// The actions, options, healing potion and starting spells every character is
/// given.
/// </summary>
public static partial class CharacterKit
{
    private const string UnarmedWeaponName = "Unarmed Combat";
    private const string HealingPotionLabel = "Potion of Healing";
    private const string HealingPotionRoll = "2d4+2";
    private const string PotionsCounterLabel = "Potions";

    private static readonly string[] UniversalActions =
    [
        "Shove",
        "Disengage",
        "Dodge",
        "Grapple",
    ];

    private static readonly string[] UniversalOptions =
    [
        "Advantage",
        "Disadvantage"
    ];

    private static readonly string[] JebbsSpells =
    [
        "Fire Bolt",
        "Moonbeam",
        "Poison Spray",
        "Ice Knife",
        "Cure Wounds",
        "Entangle",
    ];

    private static readonly Guid JebbId = Guid.Parse("40000000-0000-0000-0000-000000000002");

    /// <summary>
    /// Gives every character that is not deleted whatever of the kit it does not
    /// already have. Anything a character already has of the named kind is left
    /// alone, so an administrator's own edits survive every startup.
    /// </summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // ToList loads every character before the loop, so the queries made inside it don't run
        // while this one is still being read.
        foreach (Character character in db.Characters.IgnoreQueryFilters().Where(c => c.DeletedUtc == null).ToList())
        {
            EnsureActions(db, character);
            EnsureOptions(db, character);
            EnsureHealingPotion(db, character);
            EnsureSpells(db, character);
        }

        MatchJebbsOwnPage(db);
        // One SaveChanges writes every addition from every character together.
        db.SaveChanges();
    }

    /// <summary>
    /// Seeds an unarmed strike, when the unarmed weapon exists, and the universal
    /// actions for a character that has no main actions yet.
    /// </summary>
    private static void EnsureActions(GameAccountantDbContext db, Character character)
    {
        // && binds tighter than ||, so this reads as (own row in MainWeapon) or (own row in
        // MainOther); a row in either group skips all the seeding below.
        if (db.CharacterActions.Any(a => a.CharacterId == character.Id && a.Group == "MainWeapon" || a.CharacterId == character.Id && a.Group == "MainOther"))
            return;

        // The weapon is found by name; if none matches, no strike is added and the universal
        // actions start at slot 0.
        Guid? unarmedWeaponId = db.Weapons.FirstOrDefault(w => w.Name == UnarmedWeaponName)?.Id;

        // One counter numbers the whole block: with the unarmed weapon, the strike takes 0 and
        // Shove through Grapple take 1 to 4; without it, they take 0 to 3.
        int slot = 0;
        if (unarmedWeaponId is { } unarmed)
            db.CharacterActions.Add(new CharacterAction
            {
                Id = Guid.CreateVersion7(),
                CharacterId = character.Id,
                Group = "MainWeapon",
                Kind = "Attack",
                Label = "Unarmed Strike",
                ActionSlot = slot++,
                WeaponId = unarmed,
                ToHitBonus = character.PrimaryAbilityBonus,
                AbilityBonus = character.PrimaryAbilityBonus
            });

        foreach (string label in UniversalActions)
        {
            db.CharacterActions.Add(new CharacterAction
            {
                Id = Guid.CreateVersion7(),
                CharacterId = character.Id,
                Group = "MainOther",
                Kind = "Utility",
                Label = label,
                ActionSlot = slot++,
                ToHitBonus = label is "Shove" or "Grapple" ? character.PrimaryAbilityBonus : 0
            });
        }
    }

    /// <summary>
    /// One toggle on the option row for each universal condition that exists,
    /// for a character that has no options yet.
    /// </summary>
    private static void EnsureOptions(GameAccountantDbContext db, Character character)
    {
        if (db.CharacterActions.Any(a => a.CharacterId == character.Id && a.Group == "Option"))
            return;

        int slot = 0;
        foreach (string label in UniversalOptions)
        {
            // Options whose condition is absent are skipped before slot advances, so the toggles
            // that are added get consecutive slots.
            if (!db.Conditions.Any(c => c.Name == label))
                continue;

            db.CharacterActions.Add(new CharacterAction
            {
                Id = Guid.CreateVersion7(),
                CharacterId = character.Id,
                Group = "Option",
                Kind = "Toggle",
                Label = label,
                ActionSlot = slot++,
                ConditionName = label
            });
        }
    }

    private static void EnsureHealingPotion(GameAccountantDbContext db, Character character)
    {
        // A new Potions counter starts at zero, so using the potion action before any are added
        // makes ActionRunner report none left instead of counting down.
        if (!db.Counters.Any(c => c.CharacterId == character.Id && c.Label == PotionsCounterLabel))
        {
            db.Counters.Add(new Counter
            {
                Id = Guid.CreateVersion7(),
                CharacterId = character.Id,
                Label = PotionsCounterLabel,
                Count = 0,
                DisplayTab = "Health"
            });
        }

        // This check is independent of the counter above and looks past query filters, so a potion
        // action hidden by a filter still counts as present and no second one is added.
        if (db.CharacterActions.IgnoreQueryFilters().FirstOrDefault(a => a.CharacterId == character.Id && a.Label == HealingPotionLabel) is not null)
            return;

        db.CharacterActions.Add(new CharacterAction
        {
            Id = Guid.CreateVersion7(),
            CharacterId = character.Id,
            Group = "Bonus",
            Kind = "Roll",
            Label = HealingPotionLabel,
            ActionSlot = NextBonusSlot(db, character.Id),
            RollExpression = HealingPotionRoll,
            CounterLabel = PotionsCounterLabel
        });
    }

    private static void EnsureSpells(GameAccountantDbContext db, Character character)
    {
        if (string.IsNullOrWhiteSpace(character.Class))
            return;

        // Any prepared spell at all means the character's spells are left exactly as they are.
        if (db.KnownSpells.Any(k => k.CharacterId == character.Id && k.IsPrepared))
            return;

        // Padding both sides makes only whole names match: Classes "Druid, Wizard" becomes ",
        // Druid, Wizard, ", which contains ", Druid, " but not ", Wiz, ".
        string needle = ", " + character.Class + ", ";
        // Spells up to level 2, cantrips first and then by name, with at most eight taken.
        List<Spell> found = db.Spells.IgnoreQueryFilters()
            .Where(s => (", " + s.Classes + ", ").Contains(needle))
            .Where(s => s.Level <= 2)
            .OrderBy(s => s.Level)
            .ThenBy(s => s.Name)
            .Take(8)
            .ToList();

        int slot = 0;
        foreach (Spell spell in found)
            Prepare(db, character.Id, spell.Id, slot++);
    }

    private static void Prepare(GameAccountantDbContext db, Guid characterId, Guid spellId, int slot)
    {
        // The tracked Local set is checked first, so a row added earlier in this run is found even
        // though it is not saved yet; the database query then also reaches rows hidden by query
        // filters.
        KnownSpell? existing =
            db.KnownSpells.Local.FirstOrDefault(k => k.CharacterId == characterId && k.SpellId == spellId)
            ?? db.KnownSpells.IgnoreQueryFilters().FirstOrDefault(k => k.CharacterId == characterId && k.SpellId == spellId);

        if (existing is null)
        {
            db.KnownSpells.Add(new KnownSpell
            {
                Id = Guid.CreateVersion7(),
                CharacterId = characterId,
                SpellId = spellId,
                IsPrepared = true,
                ActionSlot = slot
            });
            return;
        }

        // An existing row is revived and reslotted instead of adding a second entry for the same
        // character and spell.
        existing.DeletedUtc = null;
        existing.IsPrepared = true;
        existing.ActionSlot = slot;
    }

    private static int NextBonusSlot(GameAccountantDbContext db, Guid characterId)
    {
        List<int> used = db.CharacterActions
            .Where(a => a.CharacterId == characterId && a.Group == "Bonus")
            .Select(a => a.ActionSlot)
            .ToList();

        // The next slot follows the highest one in use: slots 0 and 2 give 3, and none give 0.
        return used.Count == 0 ? 0 : used.Max() + 1;
    }
}
