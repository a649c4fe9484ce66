using PelreNor;

// Every test that opens a save points XDG_DATA_HOME, which is process-wide, at its own folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>A save folder of a test's own: XDG_DATA_HOME points into a new temp folder while it lives.</summary>
public sealed class TempSave : IDisposable
{
    /// <summary>
    /// Captured before the constructor changes it, so Dispose can restore it, including to unset.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public TempSave()
    {
        Root = Directory.CreateTempSubdirectory("gameaccountant-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    public string Root { get; }

    /// <summary>The save folder, GameAccountant under the temp XDG_DATA_HOME.</summary>
    public string SaveFolder => Path.Combine(Root, "GameAccountant");

    /// <summary>
    /// Each call opens a new context on the save under the current XDG_DATA_HOME.
    /// </summary>
    public GameAccountantDbContext Open() => GameAccountantDbContext.CreateDefault();

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
        // Pooled connections keep the database file open, which would block deleting the folder.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // A failed delete is ignored, so a left-over temp file does not fail the test.
        try { Directory.Delete(Root, recursive: true); }
        catch (IOException) { }
    }
}
