/*
 * Checks a fresh save: on first open it must already hold Boudicca's sheet entries and Jebb's six
 * known spells in slot order, each with its roll except Entangle. The whole save is then dumped as
 * sorted text, reopened, and dumped again. The two dumps must match, so the second open must
 * change nothing.
 */
using PelreNor;
using PelreNor.Rolling;
using PelreNor.Sync;

namespace Tests;

public class SaveTests
{
    [Fact]
    public void FreshSaveIsWholeOnFirstOpenAndASecondOpenChangesNothing()
    {
        using var save = new TempSave();
        string before;
        using (var db = save.Open())
        {
            var boudicca = db.Characters.Single(c => c.Name == "Boudicca");
            var sheet = CharacterSheet.Entries(db, boudicca.Id);
            Assert.Contains(sheet, e => e.Label == "Greataxe +1" && e.Group == "MainWeapon" && e.Kind == "RollPlan");
            Assert.Contains(sheet, e => e.Label == "Raging" && e.Kind == "Toggle");
            Assert.Contains(sheet, e => e.Label == "Potion of Healing");

            // Jebb's page is his own six, in order, each carrying its roll from the first start.
            var jebb = db.Characters.Single(c => c.Name == "Jebb");
            var page = db.KnownSpells.Where(k => k.CharacterId == jebb.Id).OrderBy(k => k.ActionSlot)
                .Join(db.Spells, k => k.SpellId, s => s.Id, (k, s) => new { s.Name, k.ActionSlot, k.RollDefinitionId })
                .ToList();
            // Slots are expected to run 0 to 5 in exactly this spell order.
            Assert.Equal(["Fire Bolt", "Moonbeam", "Poison Spray", "Ice Knife", "Cure Wounds", "Entangle"], page.Select(p => p.Name));
            Assert.Equal([0, 1, 2, 3, 4, 5], page.Select(p => p.ActionSlot));
            Assert.All(page.Where(p => p.Name != "Entangle"), p => Assert.NotNull(p.RollDefinitionId));
            before = Dump(db);
        }

        // Pooled SQLite connections are dropped, so the second `Open` starts from the file on
        // disk.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        using (var db = save.Open())
            Assert.Equal(before, Dump(db));
    }

    /// <summary>
    /// Tables are sorted by name and rows are sorted as text, so the comparison does not depend on
    /// the order rows are read.
    /// </summary>
    private static string Dump(GameAccountantDbContext db) =>
        string.Join("\n", SyncSnapshot.Read(db).OrderBy(t => t.Key).SelectMany(t =>
            t.Value.Rows.Select(r => t.Key + ": " + string.Join(", ", r.Select(c => $"{c.Key}={c.Value}"))).Order()));
}
