using PelreNor.Entities;
using PelreNor.Rolling;
using Microsoft.EntityFrameworkCore;

namespace PelreNor;

/// <summary>The link between an inventory entry and the counter it was made to, a counter adopted
/// by name for what a counted thing already has (Potion → Potions), kept matching in either
/// direction.</summary>
public static class InventoryCounters
{
    /// <summary>Gives an unlinked item the counter it identifies by name - an existing one of the
    /// same name (live or retired), else a new one, created but not yet saved, with the category
    /// its name suggests. A new or retired counter takes the item's count; a live one gives the
    /// item its own.</summary>
    public static Counter Track(GameAccountantDbContext db, ActorInventory item)
    {
        // Local is searched first so a counter added earlier in this unsaved unit of work is
        // found. IgnoreQueryFilters lets a retired counter be revived instead of duplicated.
        var counter = Find(db, item.ActorId, item.Name);

        if (counter is null)
        {
            counter = new Counter
            {
                Id = Guid.CreateVersion7(),
                CharacterId = item.ActorId,
                Label = item.Name,
                ShortLabel = item.Name,
                Count = item.Count,
                DisplayTab = CounterCategories.Classify(item.Name),
            };
            db.Counters.Add(counter);
        }
        else if (counter.DeletedUtc is not null)
        {
            counter.DeletedUtc = null;
            // A revived counter's stored count is from when it was retired, so the item's count
            // wins.
            counter.Count = item.Count;
        }
        else
        {
            // A live counter is already the source of truth, so the item adopts its count.
            item.Count = counter.Count;
        }

        item.CounterId = counter.Id;
        return counter;
    }

    /// <summary>The item stops being the counter's, so it keeps what the counter last said, and
    /// the counter is retired.</summary>
    public static void Untrack(GameAccountantDbContext db, ActorInventory item)
    {
        var counter = Counter(db, item.CounterId);
        if (counter is not null)
        {
            item.Count = counter.Count;
            // Retired rather than removed, so a later Track by the same name revives this row.
            counter.DeletedUtc = DateTime.UtcNow;
        }

        item.CounterId = null;
    }

    /// <summary>The counter is gone. Its entries keep its last known amount and are unlinked.</summary>
    public static void Released(GameAccountantDbContext db, Counter counter)
    {
        // IgnoreQueryFilters so filtered-out entries are unlinked too, and none keep an id for a
        // counter that is gone.
        foreach (var item in db.ActorInventories.IgnoreQueryFilters()
            .Where(i => i.CounterId == counter.Id)
            .ToList())
        {
            item.Count = counter.Count;
            item.CounterId = null;
        }
    }

    /// <summary>Gives the item linked to the counter the counter's count.</summary>
    public static void MatchInventory(GameAccountantDbContext db, Counter counter)
    {
        // Local first, so an unsaved link made in this unit of work is matched before the database
        // is asked.
        var item = db.ActorInventories.Local.FirstOrDefault(i => i.CounterId == counter.Id)
            ?? db.ActorInventories.IgnoreQueryFilters().FirstOrDefault(i => i.CounterId == counter.Id);
        if (item is not null && item.Count != counter.Count)
        {
            item.Count = counter.Count;
        }
    }

    /// <summary>Gives the counter the item is linked to the item's count.</summary>
    public static void MatchCounter(GameAccountantDbContext db, ActorInventory item)
    {
        var counter = Counter(db, item.CounterId);
        if (counter is not null && counter.Count != item.Count)
        {
            counter.Count = item.Count;
        }
    }

    private static Counter? Counter(GameAccountantDbContext db, Guid? id)
        => id is null ? null
            : db.Counters.Local.FirstOrDefault(c => c.Id == id)
                ?? db.Counters.IgnoreQueryFilters().FirstOrDefault(c => c.Id == id);

    private static Counter? Find(GameAccountantDbContext db, Guid ownerId, string label)
        => db.Counters.Local.FirstOrDefault(c => c.CharacterId == ownerId && c.Label == label)
            ?? db.Counters.IgnoreQueryFilters()
                .FirstOrDefault(c => c.CharacterId == ownerId && c.Label == label);
}
