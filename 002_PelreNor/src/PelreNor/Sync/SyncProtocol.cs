using System.Buffers.Binary;
using System.Globalization;
using System.Text.Json;

namespace PelreNor.Sync;

/// <summary>
/// One sync conversation over a connected stream. Both ends run the same code: each sends its
/// node id and its whole snapshot while reading the other's, then merges what it read.
/// </summary>
/// <remarks>
/// A message is a four-byte big-endian length and that many bytes of UTF-8 JSON:
/// <c>{"node": id, "tables": {table: [{column: value}]}}</c>. A value keeps its SQLite kind:
/// an integer is written without a decimal point, a real always with one.
/// </remarks>
public static class SyncProtocol
{
    /// <summary>Exchanges snapshots with the peer on <paramref name="stream"/> and merges the
    /// peer's into this side's save under <paramref name="gate"/>.</summary>
    public static async Task<MergeResult> ExchangeAsync(Stream stream, Guid nodeId,
        Func<GameAccountantDbContext> openContext, SemaphoreSlim gate, CancellationToken cancellation)
    {
        // One context for the whole exchange, as the service expects one per connection.
        using var db = await Gated(gate, openContext, cancellation);
        var outgoing = await Gated(gate, () => Encode(nodeId, SyncSnapshot.Read(db)), cancellation);

        // Both at once: two large snapshots would otherwise each wait for the other to be read.
        var sending = SendAsync(stream, outgoing, cancellation);
        var receiving = ReceiveAsync(stream, cancellation);
        await Task.WhenAll(sending, receiving);

        var (remoteNode, tables) = Decode(receiving.Result);
        if (remoteNode == nodeId)
            throw new InvalidOperationException($"The peer claims this node's own id {nodeId}; refusing its snapshot.");

        return await Gated(gate, () => SyncMerger.Merge(db, tables), cancellation);
    }

    /// <summary>Runs <paramref name="work"/> while holding the save's gate.</summary>
    private static async Task<T> Gated<T>(SemaphoreSlim gate, Func<T> work, CancellationToken cancellation)
    {
        await gate.WaitAsync(cancellation);
        try
        {
            return work();
        }
        finally
        {
            gate.Release();
        }
    }

    private static async Task SendAsync(Stream stream, byte[] message, CancellationToken cancellation)
    {
        var length = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(length, message.Length);
        await stream.WriteAsync(length, cancellation);
        await stream.WriteAsync(message, cancellation);
        await stream.FlushAsync(cancellation);
    }

    private static async Task<byte[]> ReceiveAsync(Stream stream, CancellationToken cancellation)
    {
        var length = new byte[4];
        await stream.ReadExactlyAsync(length, cancellation);
        var size = BinaryPrimitives.ReadInt32BigEndian(length);
        if (size < 0)
            throw new InvalidDataException("The peer sent a negative message length.");
        var message = new byte[size];
        await stream.ReadExactlyAsync(message, cancellation);
        return message;
    }

    private static byte[] Encode(Guid nodeId, Dictionary<string, TableSnapshot> tables)
    {
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartObject();
            writer.WriteString("node", nodeId);
            writer.WriteStartObject("tables");
            foreach (var (table, snapshot) in tables)
            {
                writer.WriteStartArray(table);
                foreach (var row in snapshot.Rows)
                {
                    writer.WriteStartObject();
                    foreach (var (column, value) in row)
                    {
                        writer.WritePropertyName(column);
                        WriteValue(writer, value);
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
        return buffer.ToArray();
    }

    private static void WriteValue(Utf8JsonWriter writer, object? value)
    {
        switch (value)
        {
            case null:
                writer.WriteNullValue();
                break;
            case long integer:
                writer.WriteNumberValue(integer);
                break;
            case double real:
                var text = real.ToString("R", CultureInfo.InvariantCulture);
                writer.WriteRawValue(text.IndexOfAny(['.', 'E']) >= 0 ? text : text + ".0");
                break;
            default:
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                break;
        }
    }

    private static (Guid Node, Dictionary<string, TableSnapshot> Tables) Decode(byte[] message)
    {
        using var document = JsonDocument.Parse(message);
        var root = document.RootElement;
        var tables = new Dictionary<string, TableSnapshot>();
        foreach (var table in root.GetProperty("tables").EnumerateObject())
        {
            var snapshot = new TableSnapshot();
            foreach (var row in table.Value.EnumerateArray())
                snapshot.Rows.Add(row.EnumerateObject().ToDictionary(c => c.Name, c => ReadValue(c.Value)));
            tables[table.Name] = snapshot;
        }
        return (root.GetProperty("node").GetGuid(), tables);
    }

    private static object? ReadValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Null => null,
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number when value.GetRawText().IndexOfAny(['.', 'e', 'E']) >= 0 => value.GetDouble(),
        JsonValueKind.Number => value.GetInt64(),
        _ => throw new InvalidDataException($"The peer sent a {value.ValueKind} where a column value belongs."),
    };
}
