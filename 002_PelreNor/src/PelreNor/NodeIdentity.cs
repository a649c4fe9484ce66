namespace PelreNor;

/// <summary>
/// This machine's answer to "which node is this" - the same value every call in the process
/// reports.
///
/// Kept in a file in the given directory (<c>node.id</c>), generated once with
/// <see cref="Guid.CreateVersion7"/> so that identities are time-ordered.
/// </summary>
public static class NodeIdentity
{
    /// <summary>Serialises reading and generation within the process.</summary>
    private static readonly Lock Gate = new();

    private static Guid _cached;

    public static Guid GetOrCreate(string directory)
    {
        lock (Gate)
        {
            // Guid.Empty means not yet loaded. The directory is not part of the cache, so the
            // first call's directory decides for the whole process.
            if (_cached != Guid.Empty)
            {
                return _cached;
            }

            var path = Path.Combine(directory, "node.id");
            // A missing, unparseable or empty id falls through and is replaced by a new one.
            if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var existing)
                && existing != Guid.Empty)
            {
                return _cached = existing;
            }

            // Cached before writing, so a failed write still leaves one identity for the whole
            // process.
            _cached = Guid.CreateVersion7();
            try
            {
                File.WriteAllText(path, _cached.ToString());
            }
            catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
            {
                // Can't persist - this run's identity is the one the rows carry, and the next run
                // generates another.
            }

            return _cached;
        }
    }
}
