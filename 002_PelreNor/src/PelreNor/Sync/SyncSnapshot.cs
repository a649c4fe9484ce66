using System.Data.Common;
using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace PelreNor.Sync;

/// <summary>
/// Every row of one table, as a column → value map, which is all the merge algorithm needs to
/// read or create a row. Rows not in the table yet are simply not in the list.
/// </summary>
public sealed class TableSnapshot
{
    public List<Dictionary<string, object?>> Rows { get; init; } = [];
}

/// <summary>
/// Reads the wire snapshot from a database (inside one transaction, so SQLite's snapshot
/// isolation gives every table of it the same instant) and works out the per-entity metadata
/// the <see cref="SyncMerger"/> needs. Everything is discovered from the model, so nothing
/// here names a single entity.
/// </summary>
public static class SyncSnapshot
{
    /// <summary>
    /// The replicated tables, base types first: a table comes before the tables of the types
    /// deriving from it, so a freshly joined node can create them in the order they're received.
    /// Ties are ordered by table name.
    /// </summary>
    public static IReadOnlyList<string> ReplicatedTables(GameAccountantDbContext db)
    {
        // Several entity types can map to one table, so they are grouped and the table takes its
        // shallowest depth. A table holding a root (depth 0) and a subtype (depth 1) sorts at 0.
        var tables = db.SyncedEntityTypes
            .Select(t => new { Table = t.GetTableName()!, Depth = Depth(t) })
            .GroupBy(x => x.Table)
            .Select(g => new { Table = g.Key, Depth = g.Min(x => x.Depth) })
            .OrderBy(x => x.Depth)
            .ThenBy(x => x.Table)
            .Select(x => x.Table);

        return [.. tables];
    }

    /// <summary>How deep in the inheritance chain a type is (0 for a root).</summary>
    private static int Depth(IEntityType type)
    {
        var depth = 0;
        // Counts the links up to the root. A type with one base gives 1.
        for (var baseType = type.BaseType; baseType is not null; baseType = baseType.BaseType)
            depth++;
        return depth;
    }

    /// <summary>
    /// Child table → parent table for every replicated entity type with a replicated base.
    /// A TPT child (Creature) shares its parent's (NonPlayerCharacter) primary key: its row id
    /// is the parent's id, and the two rows travel together.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ParentTables(GameAccountantDbContext db)
    {
        var parents = new Dictionary<string, string>();
        foreach (var t in db.SyncedEntityTypes)
        {
            var table = t.GetTableName();
            var baseTable = t.BaseType?.GetTableName();
            // The inequality leaves out subtypes stored in their parent's own table, since those
            // have no separate parent row.
            if (table is not null && baseTable is not null && baseTable != table)
                parents[table] = baseTable;
        }
        return parents;
    }

    /// <summary>The MonotonicAttribute columns of every table, by column name. Build once.</summary>
    public static IReadOnlyDictionary<string, HashSet<string>> MonotonicColumns(GameAccountantDbContext db)
    {
        var columns = new Dictionary<string, HashSet<string>>();
        foreach (var t in db.SyncedEntityTypes)
        {
            var table = t.GetTableName();
            if (table is null) continue;
            foreach (var property in t.GetProperties())
            {
                // A property without a PropertyInfo, such as a shadow property, can never carry
                // the attribute. The inherit flag lets the attribute count when it is declared on
                // a base member.
                if (property.PropertyInfo is null ||
                    property.PropertyInfo.GetCustomAttributes(typeof(MonotonicAttribute), true).Length == 0)
                    continue;
                var column = property.GetColumnName();
                if (column is null) continue;
                if (!columns.TryGetValue(table, out var set))
                    columns[table] = set = new HashSet<string>(StringComparer.Ordinal);
                set.Add(column);
            }
        }
        return columns;
    }

    /// <summary>Feeds every replicated table's latest UpdatedUtc into the context's clock.</summary>
    public static void SeedClock(GameAccountantDbContext db)
    {
        var connection = db.Database.GetDbConnection();
        // The connection is opened if needed but never closed here, and it stays with the context.
        if (connection.State != System.Data.ConnectionState.Open)
            connection.Open();

        foreach (var table in ReplicatedTables(db))
        {
            try
            {
                using var command = connection.CreateCommand();
                // The table name comes from the model and is quoted as an identifier. MAX yields
                // DBNull for an empty table.
                command.CommandText = $"SELECT MAX(\"UpdatedUtc\") FROM \"{table}\"";
                var value = command.ExecuteScalar();
                // The value may come back as text, so it is parsed culture-independently.
                // RoundtripKind keeps a UTC marker or offset in the parsed Kind.
                if (value is not null and not DBNull &&
                    DateTime.TryParse(Convert.ToString(value), System.Globalization.CultureInfo.InvariantCulture,
                                      System.Globalization.DateTimeStyles.RoundtripKind, out var latest))
                    db.Clock.Observe(latest);
            }
            catch (DbException)
            {
                // A table every migration has created but this database somehow lacks
                // shouldn't stop the service from starting; the clock just keeps what it had.
            }
        }
    }

    /// <summary>Reads every replicated table as column maps.</summary>
    public static Dictionary<string, TableSnapshot> Read(GameAccountantDbContext db)
    {
        var connection = db.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open)
            connection.Open();

        var result = new Dictionary<string, TableSnapshot>();
        // One transaction for every table, so all of them are read at the same instant and a
        // parent row never comes from a different moment than its child.
        using (var transaction = connection.BeginTransaction())
        {
            foreach (var table in ReplicatedTables(db))
            {
                var snapshot = new TableSnapshot();
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = $"SELECT * FROM \"{table}\"";
                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object?>();
                        for (var i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        snapshot.Rows.Add(row);
                    }
                }

                result[table] = snapshot;
            }
            // Nothing was written, so committing only ends the read.
            transaction.Commit();
        }
        return result;
    }
}
