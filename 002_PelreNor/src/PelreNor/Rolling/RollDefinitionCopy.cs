/*
 * Duplicates a roll definition and its parts as new tracked entities. Nothing is saved here, so
 * the caller must save the context afterwards.
 */
using PelreNor.Entities;

namespace PelreNor.Rolling;

public static class RollDefinitionCopy
{
    public static RollDefinition CopyTo(GameAccountantDbContext db, RollDefinition source, Guid? ownerId, string label)
    {
        // Guid.CreateVersion7 gives a time-ordered id.
        var copy = new RollDefinition
        {
            Id = Guid.CreateVersion7(),
            CharacterId = ownerId,
            Label = label,
            Description = source.Description,
            Group = source.Group,
            CounterLabel = source.CounterLabel,
            Restores = source.Restores,
        };
        db.RollDefinitions.Add(copy);

        // The parts are read from the database, not from tracked changes, and sorted by Order.
        // ToList finishes the query before any new parts are added.
        foreach (RollPart part in db.RollParts.Where(p => p.RollDefinitionId == source.Id).OrderBy(p => p.Order).ToList())
            db.RollParts.Add(part.CloneFor(copy.Id));

        return copy;
    }

    public static void LinkKnownSpellToLibrary(GameAccountantDbContext db, KnownSpell known, string spellName)
    {
        // A spell already linked is left alone, so repeat calls add no extra copies.
        if (known.RollDefinitionId is not null)
            return;

        // A library entry is an unowned definition in the "Spell" group whose label exactly equals
        // the spell name.
        RollDefinition? definition = db.RollDefinitions.FirstOrDefault(d =>
            d.CharacterId == null && d.Group == "Spell" && d.Label == spellName);
        if (definition is null)
            return;

        known.RollDefinitionId = CopyTo(db, definition, known.CharacterId, definition.Label).Id;
    }
}
