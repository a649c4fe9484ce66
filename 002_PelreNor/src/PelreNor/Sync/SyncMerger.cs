using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Sync;

/// <summary>
/// Merges a peer's snapshot into this side's save, in one transaction. Both sides run it on each
/// other's snapshot and decide every row alike, so after one exchange the two saves agree:
/// <list type="bullet">
/// <item>a row this side lacks is inserted;</item>
/// <item>a row both have is replaced when the remote one was written later (<c>UpdatedUtc</c>),
/// a tie going to the larger <c>OriginNodeId</c>; a child table's row follows its parent row;</item>
/// <item>a <see cref="Entities.MonotonicAttribute"/> column keeps the larger value, whichever row wins;</item>
/// <item>a remote row that a unique index refuses is left out and counted as ignored.</item>
/// </list>
/// </summary>
public static class SyncMerger
{
    private const int SqliteConstraint = 19;

    private enum Decision { Keep, Insert, Replace }

    public static MergeResult Merge(GameAccountantDbContext db, IReadOnlyDictionary<string, TableSnapshot> remote)
    {
        var local = SyncSnapshot.Read(db);
        var parents = SyncSnapshot.ParentTables(db);
        var monotonic = SyncSnapshot.MonotonicColumns(db);
        var keys = db.SyncedEntityTypes.GroupBy(t => t.GetTableName()!).ToDictionary(g => g.Key,
            g => g.First().FindPrimaryKey()!.Properties.Select(p => p.GetColumnName()).ToArray());
        var decisions = new Dictionary<string, Dictionary<string, Decision>>();
        int inserted = 0, updated = 0, ignored = 0;

        var connection = db.Database.GetDbConnection();
        // Rows come table by table, not in foreign-key order; the upgrade does the same.
        Execute(connection, "PRAGMA foreign_keys = OFF");
        try
        {
            using var transaction = connection.BeginTransaction();
            foreach (var table in SyncSnapshot.ReplicatedTables(db))
            {
                if (!remote.TryGetValue(table, out var theirs))
                    continue;

                var key = keys[table];
                var columns = Columns(connection, transaction, table);
                var ours = local[table].Rows.ToDictionary(r => KeyOf(r, key), StringComparer.OrdinalIgnoreCase);
                var tableDecisions = decisions[table] = new(StringComparer.OrdinalIgnoreCase);
                parents.TryGetValue(table, out var parent);
                monotonic.TryGetValue(table, out var rising);

                foreach (var row in theirs.Rows)
                {
                    if (row.GetValueOrDefault("UpdatedUtc") is string stamp && ParseStamp(stamp) is { } seen)
                        db.Clock.Observe(seen);

                    var rowKey = KeyOf(row, key);
                    ours.TryGetValue(rowKey, out var mine);
                    var decision = parent is not null
                        ? decisions[parent].GetValueOrDefault(rowKey) == Decision.Keep ? Decision.Keep
                            : mine is null ? Decision.Insert : Decision.Replace
                        : mine is null ? Decision.Insert
                        : Later(row, mine) ? Decision.Replace : Decision.Keep;

                    var values = row.Where(c => columns.Contains(c.Key)).ToDictionary(c => c.Key, c => c.Value);
                    var raised = new List<string>();
                    foreach (var column in rising?.Where(values.ContainsKey) ?? [])
                    {
                        if (mine is null) continue;
                        values[column] = Larger(values[column], mine.GetValueOrDefault(column));
                        if (!Equals(values[column], mine.GetValueOrDefault(column))) raised.Add(column);
                    }

                    var written = decision switch
                    {
                        Decision.Insert => Run(connection, transaction, Insert(table, values.Keys), values.Keys, [], values),
                        Decision.Replace => Run(connection, transaction, Update(table, values.Keys, key),
                            values.Keys.Except(key), key, values),
                        _ => raised.Count > 0 && Run(connection, transaction, Update(table, raised, key), raised, key, values),
                    };
                    tableDecisions[rowKey] = written ? decision : Decision.Keep;
                    if (!written) ignored++;
                    else if (decision == Decision.Insert) inserted++;
                    else updated++;
                }
            }
            transaction.Commit();
        }
        finally
        {
            Execute(connection, "PRAGMA foreign_keys = ON");
        }

        return new MergeResult(inserted, updated, ignored);
    }

    /// <summary>Whether the remote row outranks ours: written later, or at the same instant by the
    /// larger node id, so that both sides pick the same row.</summary>
    private static bool Later(Dictionary<string, object?> theirs, Dictionary<string, object?> ours)
    {
        var order = Nullable.Compare(ParseStamp(theirs.GetValueOrDefault("UpdatedUtc") as string),
            ParseStamp(ours.GetValueOrDefault("UpdatedUtc") as string));
        return order != 0 ? order > 0
            : string.Compare(Convert.ToString(theirs.GetValueOrDefault("OriginNodeId")),
                Convert.ToString(ours.GetValueOrDefault("OriginNodeId")), StringComparison.OrdinalIgnoreCase) > 0;
    }

    private static DateTime? ParseStamp(string? text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var stamp) ? stamp : null;

    private static object? Larger(object? a, object? b) =>
        a is null ? b : b is null ? a : Convert.ToDouble(a, CultureInfo.InvariantCulture) >= Convert.ToDouble(b, CultureInfo.InvariantCulture) ? a : b;

    private static string KeyOf(Dictionary<string, object?> row, string[] key) =>
        string.Join('|', key.Select(k => Convert.ToString(row.GetValueOrDefault(k), CultureInfo.InvariantCulture)));

    private static HashSet<string> Columns(DbConnection connection, DbTransaction transaction, string table)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"SELECT \"name\" FROM pragma_table_info('{table}')";
        using var reader = command.ExecuteReader();
        var columns = new HashSet<string>(StringComparer.Ordinal);
        while (reader.Read())
            columns.Add(reader.GetString(0));
        return columns;
    }

    private static string Insert(string table, IEnumerable<string> columns) =>
        $"INSERT INTO \"{table}\" ({string.Join(", ", columns.Select(c => $"\"{c}\""))}) " +
        $"VALUES ({string.Join(", ", columns.Select(c => $"@{Parameter(c)}"))})";

    private static string Update(string table, IEnumerable<string> columns, string[] key) =>
        $"UPDATE \"{table}\" SET {string.Join(", ", columns.Except(key).Select(c => $"\"{c}\" = @{Parameter(c)}"))} " +
        $"WHERE {string.Join(" AND ", key.Select(k => $"\"{k}\" = @{Parameter(k)} COLLATE NOCASE"))}";

    /// <summary>A parameter name for a column: its letters and digits.</summary>
    private static string Parameter(string column) => "p_" + new string(column.Where(char.IsLetterOrDigit).ToArray());

    /// <summary>Runs an insert or update; false when a constraint (a unique index) refuses the row.</summary>
    private static bool Run(DbConnection connection, DbTransaction transaction, string sql,
        IEnumerable<string> columns, IEnumerable<string> key, Dictionary<string, object?> values)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        foreach (var column in columns.Concat(key).Distinct())
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@" + Parameter(column);
            parameter.Value = values[column] ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        try
        {
            command.ExecuteNonQuery();
            return true;
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SqliteConstraint)
        {
            return false;
        }
    }

    private static void Execute(DbConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
