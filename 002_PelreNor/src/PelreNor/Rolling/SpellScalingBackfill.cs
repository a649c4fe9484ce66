using PelreNor.Entities;
using PelreNor.SeedData;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>
/// Gives the spell amounts that carry an upcast rule an explicit one where the database has none.
/// </summary>
/// <remarks>
/// Seeded rows are repaired only while their expression still matches the seed's. Character copies of a
/// campaign-wide spell are then repaired from the matching campaign-wide part.
/// </remarks>
public static class SpellScalingBackfill
{
    /// <summary>
    /// Its Id must not match a seeded part that already scales, or ToDictionary throws on the
    /// duplicate key.
    /// </summary>
    private static readonly RollPart MagicMissileDart = new()
    {
        Id = Guid.Parse("83000000-0000-0000-0000-000000000011"),
        Expression = "1d4",
        ScalesWith = "SlotLevel",
        ScaleRepeat = 1
    };

    /// <summary>Runs both passes: seeded spell parts first, then character copies.</summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // The reference copies to read from: every seeded spell part that declares a scaling rule,
        // plus the Magic Missile dart.
        var canonical = SpellRollSeedData.Parts
            .Where(p => p.ScalesWith != "None")
            .Append(MagicMissileDart)
            .ToDictionary(p => p.Id);
        // Materialized as a list so Contains can be translated into the database query.
        var ids = canonical.Keys.ToList();

        var seeded = db.RollParts.Where(p => ids.Contains(p.Id)).ToList();
        var changed = false;
        foreach (var row in seeded)
        {
            var source = canonical[row.Id];
            // Only rows still on the unset rule and the seed's exact expression are repaired. A
            // row whose expression differs from the seed is left as it is.
            if (IsUnset(row.ScalesWith) && row.Expression == source.Expression)
            {
                Apply(row, source);
                changed = true;
            }
        }
        // Saved before the second pass because that pass filters on ScalesWith in the database, so
        // only saved repairs count as campaign-wide sources.
        if (changed)
        {
            db.SaveChanges();
        }

        // Character copies, by label. A per-character definition (label copied, CharacterId set) that
        // still carries the unset rule is repaired only when its order, kind and expression match a
        // campaign-wide part of the same label.
        var campaignWideParts = db.RollParts
            .Join(db.RollDefinitions, part => part.RollDefinitionId, definition => definition.Id,
                (part, definition) => new { part, definition })
            .Where(x => x.definition.CharacterId == null
                && x.definition.Group == "Spell"
                && x.part.ScalesWith != "None" && x.part.ScalesWith != "")
            .Select(x => new { x.definition.Label, x.part })
            .ToList();
        // With no campaign-wide scaling part, no copy can match, so the label and character
        // queries are skipped.
        if (campaignWideParts.Count == 0)
        {
            return;
        }
        var labels = campaignWideParts.Select(t => t.Label).Distinct().ToList();
        var characterParts = db.RollParts
            .Join(db.RollDefinitions, part => part.RollDefinitionId, definition => definition.Id,
                (part, definition) => new { part, definition })
            .Where(x => x.definition.CharacterId != null
                && x.definition.Group == "Spell"
                && labels.Contains(x.definition.Label))
            .Select(x => new { x.definition.Label, x.part })
            .ToList();

        var characterChanged = false;
        foreach (var copy in characterParts.Where(c => IsUnset(c.part.ScalesWith)))
        {
            // The first match wins when two campaign-wide definitions share a label and part
            // shape. Their order is whatever the query returned.
            var source = campaignWideParts
                .FirstOrDefault(sp => sp.Label == copy.Label
                    && sp.part.Order == copy.part.Order
                    && sp.part.Kind == copy.part.Kind
                    && sp.part.Expression == copy.part.Expression)?
                .part;
            if (source != null)
            {
                Apply(copy.part, source);
                characterChanged = true;
            }
        }
        if (characterChanged)
        {
            db.SaveChanges();
        }
    }

    /// <summary>
    /// Empty and "None" both count as no rule, matching the exclusions in the campaign-wide filter.
    /// </summary>
    private static bool IsUnset(string rule) => rule is "" or "None";

    /// <summary>
    /// All four scaling fields are copied together, so a row never pairs a new ScalesWith with
    /// stale repeat or bonus values.
    /// </summary>
    private static void Apply(RollPart row, RollPart source)
    {
        row.ScalesWith = source.ScalesWith;
        row.ScaleExpression = source.ScaleExpression;
        row.ScaleRepeat = source.ScaleRepeat;
        row.ScaleFlatBonus = source.ScaleFlatBonus;
    }
}
