using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using PelreNor.Entities;
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace PelreNor.DataPortability;

/// <summary>
/// Static utility for exporting the entire game database to a spreadsheet file
/// and for importing data back from a spreadsheet.
/// <para>Each table becomes a worksheet; sheets are named after the database
/// table name (sanitized for Excel's 31-character limit).</para>
/// <para>Columns follow the table's own column order. Integers and reals are
/// written as numbers; every other value is written as text.</para>
/// <para>On import, sheets whose name matches no table in the model are
/// skipped.</para>
/// </summary>
public static class SpreadsheetDataService
{
    // ── Export ─────────────────────────────────────────────────────────

    /// <summary>
    /// Export all user tables from the database to a spreadsheet file.
    /// Creates a new workbook with one worksheet per table.
    /// </summary>
    /// <param name="db">The database context to export from.</param>
    /// <param name="filePath">Path to write the resulting spreadsheet (.xlsx).</param>
    public static void Export(GameAccountantDbContext db, string filePath)
    {
        // The cast assumes the SQLite provider. The connection belongs to the context, so it is
        // closed only if this method opened it.
        var connection = (SqliteConnection)db.Database.GetDbConnection();
        bool wasOpen = connection.State == ConnectionState.Open;
        if (!wasOpen)
            connection.Open();

        try
        {
            using var workbook = new XLWorkbook();

            foreach (string tableName in GetTableNames(connection))
            {
                // Sheet names must be unique within a workbook, so table names must stay distinct
                // after replacement and truncation.
                IXLWorksheet worksheet = workbook.Worksheets.Add(SanitizeSheetName(tableName));

                using var command = connection.CreateCommand();
                // A doubled quote escapes a quote inside an SQLite identifier, e.g. a"b becomes
                // "a""b".
                command.CommandText = "SELECT * FROM \"" + tableName.Replace("\"", "\"\"") + "\"";

                using var reader = command.ExecuteReader();

                // Header row with column names
                for (int col = 0; col < reader.FieldCount; col++)
                    worksheet.Cell(1, col + 1).Value = reader.GetName(col);

                // Bold header row.
                var header = worksheet.Row(1);
                header.Style.Font.Bold = true;

                // Data rows. Empty cells are left empty.
                int row = 2;
                while (reader.Read())
                {
                    for (int col = 0; col < reader.FieldCount; col++)
                    {
                        // A null is left as an empty cell, and on import an empty cell reads back
                        // as null.
                        if (reader.IsDBNull(col))
                            continue;

                        // Integers and reals stay numbers; anything else is
                        // written as text.
                        IXLCell cell = worksheet.Cell(row, col + 1);
                        object value = reader.GetValue(col);
                        // SQLite returns INTEGER as long and REAL as double. Booleans, dates and
                        // GUIDs arrive as long or text and are written that way.
                        if (value is long whole)
                            cell.Value = whole;
                        else if (value is double real)
                            cell.Value = real;
                        else
                            cell.Value = value.ToString();
                    }
                    row++;
                }

                // Keep the header on screen, and give the columns a width that
                // fits what is in them rather than a constant.
                worksheet.SheetView.FreezeRows(1);
                // Run after all rows are written, since the width is measured from the cells
                // present.
                worksheet.Columns().AdjustToContents();
            }

            // Nothing is written to disk until every sheet is built, so a failure part way leaves
            // no file behind.
            workbook.SaveAs(filePath);
        }
        finally
        {
            if (!wasOpen)
                connection.Close();
        }
    }

    // ── Import ─────────────────────────────────────────────────────────

    /// <summary>
    /// Import data from an .xlsx file. Rows whose primary key is not yet
    /// present are inserted; rows already present are left untouched.
    /// <para>Each worksheet must be named after the database table it represents.</para>
    /// </summary>
    /// <param name="db">The database context to import into.</param>
    /// <param name="filePath">Path to the spreadsheet file (.xlsx).</param>
    /// <returns>The number of rows successfully imported.</returns>
    public static int Import(GameAccountantDbContext db, string filePath)
    {
        var connection = (SqliteConnection)db.Database.GetDbConnection();
        bool wasOpen = connection.State == ConnectionState.Open;
        if (!wasOpen)
            connection.Open();

        try
        {
            using var workbook = new XLWorkbook(filePath);

            // Build a lookup of table name → entity type
            var tableToEntityType = db.Model.GetEntityTypes()
                .Where(t => t.GetTableName() != null)
                .ToDictionary(t => t.GetTableName()!, t => t, StringComparer.OrdinalIgnoreCase);

            // Read all sheets into a table-name → rows lookup
            var sheetData = ReadSheets(workbook, tableToEntityType.Keys);

            // Track which tables we have processed (to skip duplicates)
            var processedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Actors and Characters go first, because a character needs its Actor row and its
            // Character row joined into one entity. They are then marked processed so the loop
            // below skips them.
            int imported = ImportActorsAndCharacters(db, connection, sheetData, processedTables);

            // Process remaining tables
            foreach ((string tableName, IEntityType entityType) in tableToEntityType)
            {
                if (processedTables.Contains(tableName))
                    continue;

                // A table with no matching sheet is left as it is.
                if (!sheetData.TryGetValue(tableName, out List<Dictionary<string, string?>>? rows))
                    continue;

                imported += ImportGenericTable(db, connection, entityType, tableName, rows);
            }

            // Until here entities are only tracked, and one SaveChanges writes them all. A
            // conversion error thrown earlier means nothing is written, and the count returned
            // counts rows added to the context.
            db.SaveChanges();
            return imported;
        }
        finally
        {
            if (!wasOpen)
                connection.Close();
        }
    }

    // ── Shared helpers ─────────────────────────────────────────────────

    /// <summary>
    /// User tables, in name order, leaving out SQLite's own tables and the
    /// migration history.
    /// </summary>
    private static List<string> GetTableNames(SqliteConnection connection)
    {
        var tableNames = new List<string>();

        using var command = connection.CreateCommand();
        command.CommandText =
            "SELECT name FROM sqlite_master " +
            "WHERE type='table' AND name NOT LIKE 'sqlite_%' " +
            "AND name <> '__EFMigrationsHistory' ORDER BY name";

        using var reader = command.ExecuteReader();
        while (reader.Read())
            tableNames.Add(reader.GetString(0));

        return tableNames;
    }

    /// <summary>
    /// Sanitize a table name for use as an Excel worksheet name.
    /// Excel worksheet names must not contain \ / ? * [ ] : and must be ≤ 31 chars.
    /// </summary>
    private static string SanitizeSheetName(string tableName)
    {
        string safe = tableName;
        foreach (char illegal in new[] { '\\', '/', '?', '*', '[', ']', ':' })
            safe = safe.Replace(illegal, '_');

        // A 40-character name keeps its first 31 characters. Import matches sheet names to table
        // names exactly (ignoring case), so a truncated or altered name is skipped on the way back
        // in.
        return safe.Length > 31 ? safe[..31] : safe;
    }

    /// <summary>
    /// Read the header row and data rows from every worksheet named after a
    /// known table. Each sheet's rows are dictionaries keyed by column name
    /// (exact header text).
    /// </summary>
    private static Dictionary<string, List<Dictionary<string, string?>>> ReadSheets(
        XLWorkbook workbook, IEnumerable<string> knownTableNames)
    {
        var known = new HashSet<string>(knownTableNames, StringComparer.OrdinalIgnoreCase);
        var sheets = new Dictionary<string, List<Dictionary<string, string?>>>(StringComparer.OrdinalIgnoreCase);

        foreach (IXLWorksheet worksheet in workbook.Worksheets)
        {
            if (!known.Contains(worksheet.Name))
                continue;

            var rows = new List<Dictionary<string, string?>>();
            // RangeUsed is null for an empty sheet, which still gets an empty row list.
            IXLRange? range = worksheet.RangeUsed();
            if (range != null)
            {
                // First row of the used range is the header
                var headers = range.FirstRow().Cells().Select(c => c.GetString()).ToList();

                // Skip(1) drops the header. RowsUsed also leaves out fully blank rows.
                foreach (IXLRangeRow row in range.RowsUsed().Skip(1))
                {
                    var record = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
                    for (int col = 0; col < headers.Count; col++)
                    {
                        IXLCell cell = row.Cell(col + 1);
                        // Empty cells become null rather than "", and every value is read as text,
                        // numbers included.
                        record[headers[col]] = cell.IsEmpty() ? null : cell.GetString();
                    }
                    rows.Add(record);
                }
            }

            sheets[worksheet.Name] = rows;
        }

        return sheets;
    }

    /// <summary>
    /// Read all existing primary key values from a table (used to detect
    /// which imported entities are newly added vs. already present).
    /// </summary>
    private static List<string> GetExistingIds(SqliteConnection connection, string tableName, string pkColumn)
    {
        var ids = new List<string>();

        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT \"{pkColumn.Replace("\"", "\"\"")}\" FROM \"{tableName.Replace("\"", "\"\"")}\"";

        using var reader = command.ExecuteReader();
        // Values are compared as text, ignoring case, so a GUID stored in upper case matches the
        // same GUID in lower case.
        while (reader.Read())
            ids.Add(reader.GetValue(0).ToString()!);

        return ids;
    }

    /// <summary>
    /// Read the existing values of a unique key, its columns joined by a unit
    /// separator; a column with no value reads as empty.
    /// </summary>
    private static HashSet<string> GetExistingKeys(SqliteConnection connection, string tableName, List<string> columns)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {string.Join(", ", columns.Select(c => $"\"{c}\""))} FROM \"{tableName}\"";

        using var reader = command.ExecuteReader();
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        while (reader.Read())
            keys.Add(string.Join('\u001f', columns.Select((_, i) => reader.GetValue(i).ToString())));

        return keys;
    }

    // ── Import implementations ─────────────────────────────────────────

    /// <summary>
    /// Handles Actor ↔ Character pairing.
    /// <list type="bullet">
    /// <item>
    /// <description>Rows in "Actors" whose Id has no matching row in
    /// "Characters" → imported as <see cref="Actor"/>.</description>
    /// </item>
    /// <item>
    /// <description>Rows in "Actors" whose Id matches a row in "Characters"
    /// → imported as <see cref="Character"/> using combined Actor + Character
    /// data from the spreadsheet.</description>
    /// </item>
    /// </list>
    /// </summary>
    private static int ImportActorsAndCharacters(
        GameAccountantDbContext db,
        SqliteConnection connection,
        Dictionary<string, List<Dictionary<string, string?>>> sheetData,
        HashSet<string> processedTables)
    {
        const string actorsTable = "Actors";
        const string charactersTable = "Characters";

        // These are marked even when neither sheet is present, so the generic pass never imports
        // these tables directly.
        processedTables.Add(actorsTable);
        processedTables.Add(charactersTable);

        sheetData.TryGetValue(actorsTable, out var actorRows);
        sheetData.TryGetValue(charactersTable, out var characterRows);

        if (actorRows == null)
            actorRows = new List<Dictionary<string, string?>>();

        if (characterRows == null)
            characterRows = new List<Dictionary<string, string?>>();

        // Build a lookup of character records by their Id
        var charRowById = characterRows
            .Where(r => !string.IsNullOrEmpty(GetValue(r, "Id")))
            .ToDictionary(r => GetValue(r, "Id")!, r => r, StringComparer.OrdinalIgnoreCase);

        // Get existing Actor IDs to avoid duplicates
        var existingActorIds = new HashSet<string>(
            GetExistingIds(connection, actorsTable, "Id"),
            StringComparer.OrdinalIgnoreCase);

        IEntityType actorEntityType = db.Model.FindEntityType(typeof(Actor))!;
        IEntityType characterEntityType = db.Model.FindEntityType(typeof(Character))!;

        int imported = 0;

        foreach (var actorRow in actorRows)
        {
            string? id = GetValue(actorRow, "Id");
            // An actor already in the database is skipped whole, including its character data.
            if (string.IsNullOrEmpty(id) || existingActorIds.Contains(id))
                continue;

            if (charRowById.TryGetValue(id, out var charRow))
            {
                // This actor also has character data → import as Character
                var character = new Character();
                // The actor row is applied first, so a column present in both sheets takes the
                // Characters value. Character rows whose Id is in no Actors row are never
                // imported.
                SetPropertiesFromRow(character, characterEntityType, actorRow);
                SetPropertiesFromRow(character, characterEntityType, charRow);
                db.Characters.Add(character);
                imported++;
            }
            else
            {
                // Actor only → import as Actor
                var actor = new Actor();
                SetPropertiesFromRow(actor, actorEntityType, actorRow);
                db.Actors.Add(actor);
                imported++;
            }
        }

        return imported;
    }

    /// <summary>
    /// Import rows for a generic entity (every table other than
    /// Actors/Characters).
    /// Each row is checked against the existing primary key values to determine
    /// whether the entity is new or already present.
    /// <list type="bullet">
    /// <item>
    /// <description>Rows whose <i>primary key column value</i> has no matching
    /// row in the target table → entity is added.</description>
    /// </item>
    /// <item>
    /// <description>Rows that already exist are left untouched.</description>
    /// </item>
    /// </list>
    /// </summary>
    private static int ImportGenericTable(
        GameAccountantDbContext db,
        SqliteConnection connection,
        IEntityType entityType,
        string tableName,
        List<Dictionary<string, string?>> rows)
    {
        // Determine the primary key property. Each table is expected to have a
        // single-column primary key (composite PKs are not expected here).
        IProperty? pkProperty = entityType.FindPrimaryKey()?.Properties.SingleOrDefault();
        // Keyless entity types and empty sheets import nothing.
        if (pkProperty == null || rows.Count == 0)
            return 0;

        var existingIds = new HashSet<string>(
            GetExistingIds(connection, tableName, pkProperty.Name),
            StringComparer.OrdinalIgnoreCase);

        // A save mints rows of its own for its seeded characters (kit actions, skill rows) under ids
        // no other save shares: such a row is already present when a row holds its unique key.
        var uniqueKeys = entityType.GetIndexes().Where(i => i.IsUnique)
            .Select(i => i.Properties.Select(p => p.GetColumnName()).ToList())
            .Select(columns => (Columns: columns, Existing: GetExistingKeys(connection, tableName, columns)))
            .ToList();

        int imported = 0;

        foreach (var row in rows)
        {
            string? id = GetValue(row, pkProperty.Name);
            if (string.IsNullOrEmpty(id) || existingIds.Contains(id))
                continue;
            // The key is joined the same way as in GetExistingKeys, so a missing or empty cell
            // matches a database null. Only rows already in the database count, not earlier rows
            // of the same sheet.
            if (uniqueKeys.Any(k => k.Existing.Contains(string.Join('\u001f', k.Columns.Select(c => GetValue(row, c))))))
                continue;

            // The CLR type needs a parameterless constructor. Columns the sheet lacks keep the
            // values that constructor sets.
            var entity = Activator.CreateInstance(entityType.ClrType);
            SetPropertiesFromRow(entity!, entityType, row);
            db.Add(entity);
            imported++;
        }

        return imported;
    }

    /// <summary>
    /// Retrieve a value from a single sheet row (case-insensitive column
    /// lookup), or null when the column is absent.
    /// </summary>
    private static string? GetValue(Dictionary<string, string?> row, string column)
    {
        row.TryGetValue(column, out string? value);
        return value;
    }

    /// <summary>
    /// Set properties on <paramref name="instance"/> from the row data.
    /// Property type information is taken from the EF Core model
    /// (via <paramref name="entityType"/>), so each value is converted to the
    /// property's own type.
    /// </summary>
    private static void SetPropertiesFromRow(
        object instance, IEntityType entityType, Dictionary<string, string?> row)
    {
        foreach (IProperty prop in entityType.GetProperties())
        {
            // Shadow properties have no CLR property to set, so they are skipped.
            if (prop.PropertyInfo == null)
                continue;

            if (!row.TryGetValue(prop.Name, out string? raw))
                continue; // column not present in the sheet

            // An empty string was written as an empty cell, which reads back as no value.
            object? value = ConvertValue(raw, prop.ClrType);
            prop.PropertyInfo.SetValue(instance,
                value is null && !prop.IsNullable && prop.ClrType == typeof(string) ? string.Empty : value);
        }
    }

    /// <summary>
    /// Convert a raw string from the sheet into the CLR type the property expects.
    /// Supports Guid, string, bool, DateTime and enum types directly, and anything
    /// else through <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/>.
    /// Nullable types are handled via the underlying non-nullable type.
    /// </summary>
    private static object? ConvertValue(string? rawValue, Type clrType)
    {
        // int? becomes int, and string stays string. Both count as accepting null.
        Type targetType = Nullable.GetUnderlyingType(clrType) ?? clrType;
        bool isNullableOrRef = Nullable.GetUnderlyingType(clrType) != null
                               || !targetType.IsValueType;

        if (string.IsNullOrEmpty(rawValue))
        {
            // Properties with no value (empty cell): leave as null for nullable
            // or reference types; fall back to the type's default for value types.
            return isNullableOrRef ? null : Activator.CreateInstance(targetType);
        }

        if (targetType == typeof(Guid))
            return Guid.Parse(rawValue);
        if (targetType == typeof(string))
            return rawValue;
        if (targetType == typeof(bool))
            return rawValue == "1" || rawValue == "true" || rawValue == "True" || rawValue == "TRUE";
        if (targetType == typeof(DateTime))
            return DateTime.Parse(rawValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (targetType.IsEnum)
            return Enum.Parse(targetType, rawValue);

        // A number cell reads back as text in the current culture.
        return Convert.ChangeType(rawValue, targetType, CultureInfo.CurrentCulture);
    }
}
