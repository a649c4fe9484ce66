using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

public static partial class CharacterKit
{
    /// <summary>
    /// On the run that first gives Jebb spells, his page is his own six (<see cref="JebbsSpells"/>,
    /// in that order) instead of his class's first eight. A page he already has is left alone.
    /// </summary>
    private static void MatchJebbsOwnPage(GameAccountantDbContext db)
    {
        if (db.KnownSpells.Any(k => k.CharacterId == JebbId && k.IsPrepared))
            return;

        List<KnownSpell> given = db.KnownSpells.Local
            .Where(k => k.CharacterId == JebbId && db.Entry(k).State == EntityState.Added)
            .ToList();
        if (given.Count == 0)
            return;

        foreach (KnownSpell known in given)
            db.Entry(known).State = EntityState.Detached;

        int slot = 0;
        foreach (string name in JebbsSpells)
        {
            if (db.Spells.IgnoreQueryFilters().FirstOrDefault(s => s.Name == name) is { } spell)
                Prepare(db, JebbId, spell.Id, slot++);
        }
    }
}
