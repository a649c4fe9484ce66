using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>The character's sheet: the actions placed on it, plus the known spells paged onto the panel.</summary>
public static class CharacterSheet
{
    /// <summary>How many spells may sit on the paging panel.</summary>
    public const int PanelSlots = 8;

    /// <summary>The character's on-sheet actions and panel spells, ordered by slot and then by label.</summary>
    public static System.Collections.Generic.List<SheetEntry> Entries(GameAccountantDbContext db, System.Guid characterId)
    {
        // The rows are loaded first so the SheetEntry projection runs in memory.
        var entries = db.CharacterActions.Where(a => a.CharacterId == characterId && a.IsOnSheet).ToList()
            .Select(a => new SheetEntry(a.Label, a.Group, a.Kind, a.ActionSlot, Action: a))
            .ToList();
        // Item spells page in too, through the panel: one spell a slot, eight at most, never an accumulating list.
        var spells = (from known in db.KnownSpells
                      join spell in db.Spells on known.SpellId equals spell.Id
                      where known.CharacterId == characterId
                      orderby known.ActionSlot
                      select new { known, spell }).Take(PanelSlots);
        // Take sits after the slot ordering, so the eight lowest slots win. Any spells beyond the
        // eighth are dropped, not paged further.
        entries.AddRange(spells.ToList().Select(p =>
            new SheetEntry(p.spell.Name, "Spell", "Spell", p.known.ActionSlot, Spell: p.spell)));
        // Actions and spells share one order. On an equal slot they interleave by label, ignoring
        // case.
        return entries.OrderBy(e => e.ActionSlot).ThenBy(e => e.Label, System.StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>One named group.</summary>
    public static System.Collections.Generic.List<SheetEntry> Entries(GameAccountantDbContext db,
        System.Guid characterId, string group)
        => Entries(db, characterId).Where(e => e.Group == group).ToList();
}
