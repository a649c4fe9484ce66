/*
 * Checks that exporting a save writes one Excel worksheet per user table, headed by that table's
 * columns in order. Importing the workbook into a fresh save must add only the rows it lacks.
 * Columns reads table and column names straight from SQLite's catalog, so the expected layout does
 * not come from the model.
 */
using System.Globalization;
using PelreNor;
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PelreNor.DataPortability;
using PelreNor.Entities;

namespace Tests;

public class SpreadsheetTests
{
    [Fact]
    public void ExportsEveryTableAndImportsOnlyTheMissingRowsIntoAnotherSave()
    {
        using var first = new TempSave();
        using var a = first.Open();
        var wren = new Character
        {
            Id = Guid.CreateVersion7(), Name = "Wren Ashdown", Class = "Rogue", Level = 3,
            ArmorClass = 14, MaxHitPoints = 21, IsActive = true, CharacterTypeId = 1,
        };
        a.Characters.Add(wren);
        // A fractional TotalTurnSeconds tests that numbers survive the round trip, later under a
        // decimal-comma culture.
        var combatant = new EncounterCombatant { Id = Guid.CreateVersion7(), EncounterId = Guid.CreateVersion7(), Name = "Wren", TotalTurnSeconds = 40.25 };
        a.EncounterCombatants.Add(combatant);
        // Gold's abbreviation is changed only in the exported save. The import must leave the
        // second save's existing row at gp, since only missing rows are added.
        a.Coinages.Single(k => k.Label == "Gold").Abbreviation = "gold";
        a.SaveChanges();
        var workbookPath = Path.Combine(first.Root, "save.xlsx");

        SpreadsheetDataService.Export(a, workbookPath);

        var columns = Columns(a);
        using (var workbook = new XLWorkbook(workbookPath))
        {
            // Worksheet names must match the tables in name order, and row 1 of each sheet must
            // hold that table's columns.
            Assert.Equal(columns.Keys, workbook.Worksheets.Select(w => w.Name));
            Assert.All(workbook.Worksheets, w => Assert.Equal(columns[w.Name],
                w.Row(1).CellsUsed().Select(c => c.GetString())));
        }

        using var second = new TempSave();
        using var b = second.Open();
        // A machine whose culture writes a decimal comma reads the numbers back as they were.
        var culture = CultureInfo.CurrentCulture;
        // The culture is restored in finally so a failing import does not leave de-DE in place for
        // other code.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        int imported;
        try { imported = SpreadsheetDataService.Import(b, workbookPath); }
        finally { CultureInfo.CurrentCulture = culture; }

        Assert.True(imported > 0);
        // Clearing the tracker makes the reads below come from the database, not from entities
        // tracked during import.
        b.ChangeTracker.Clear();
        var arrived = b.Characters.IgnoreQueryFilters().Single(c => c.Id == wren.Id);
        Assert.Equal(("Wren Ashdown", "Rogue", 3, 14, 21, wren.CampaignId),
            (arrived.Name, arrived.Class, arrived.Level, arrived.ArmorClass, arrived.MaxHitPoints, arrived.CampaignId));
        Assert.Equal(40.25, b.EncounterCombatants.Single(x => x.Id == combatant.Id).TotalTurnSeconds);
        Assert.Equal("gp", b.Coinages.Single(k => k.Label == "Gold").Abbreviation);
        // A second import of the same workbook finds every row present and adds none.
        Assert.Equal(0, SpreadsheetDataService.Import(b, workbookPath));
    }

    /// <summary>Each user table of the save with its columns in table order.</summary>
    private static Dictionary<string, List<string>> Columns(GameAccountantDbContext db)
    {
        var connection = (SqliteConnection)db.Database.GetDbConnection();
        connection.Open();
        // SQLite's own tables and the EF migrations history are excluded, as the workbook is not
        // expected to carry them.
        var tables = Read(connection, "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' " +
            "AND name <> '__EFMigrationsHistory' ORDER BY name");
        var columns = tables.ToDictionary(t => t, t => Read(connection, $"SELECT name FROM pragma_table_info('{t}')"));
        connection.Close();
        return columns;
    }

    private static List<string> Read(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var values = new List<string>();
        while (reader.Read()) values.Add(reader.GetString(0));
        return values;
    }
}
