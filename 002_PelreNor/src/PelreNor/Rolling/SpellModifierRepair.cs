using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>
/// Restores the spell-modifier flag on character-owned spell parts from the shared spell rows that
/// record it, and does nothing else.
///
/// Repair changes one flag on the parts whose label, order, kind and expression all still match.
/// </summary>
public static class SpellModifierRepair
{
    /// <summary>Sets the flag on each character's Spell part that matches a flagged shared part.</summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // Only the rows satisfying these first, joined per row: a definition is one spell row, so
        // when several of them share a name only the rows that can take the repair come back, and
        // the names are then checked against those rows alone.
        var templates = db.RollParts
            .Join(db.RollDefinitions, part => part.RollDefinitionId, definition => definition.Id,
                (part, definition) => new { part, definition })
            .Where(x => x.definition.CharacterId == null && x.definition.Group == "Spell"
                     && x.part.UsesSpellcastingAbilityModifier)
            .Select(x => new { x.definition.Label, x.part.Order, x.part.Kind, x.part.Expression })
            .ToList();

        // With no flagged shared parts there is nothing to copy from, so the second query and the
        // save are both skipped.
        if (templates.Count == 0)
        {
            return;
        }

        var labels = templates.Select(f => f.Label).Distinct().ToList();

        // Parts that are already flagged are left out, so running this again finds nothing to
        // change.
        var owned = db.RollParts
            .Join(db.RollDefinitions, part => part.RollDefinitionId, definition => definition.Id,
                (part, definition) => new { part, definition })
            .Where(x => x.definition.CharacterId != null && x.definition.Group == "Spell"
                     && labels.Contains(x.definition.Label) && !x.part.UsesSpellcastingAbilityModifier)
            .Select(x => new { x.definition.Label, Part = x.part })
            .ToList();

        bool dirty = false;
        foreach (var copy in owned)
        {
            // A matching label is not enough: order, kind and expression must also equal one
            // flagged shared part.
            if (templates.Any(f => f.Label == copy.Label && f.Order == copy.Part.Order
                             && f.Kind == copy.Part.Kind && f.Expression == copy.Part.Expression))
            {
                copy.Part.UsesSpellcastingAbilityModifier = true;
                dirty = true;
            }
        }

        // Saves only when at least one flag was set.
        if (dirty)
        {
            db.SaveChanges();
        }
    }
}
