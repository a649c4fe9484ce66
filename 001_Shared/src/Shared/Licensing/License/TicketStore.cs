/*
 * Stores each ticket as its own file in a base directory, named from the app URL plus an extension
 * for its kind, so one URL can have both an app ticket and a library ticket. Single lookups and
 * deletes treat a missing file as absent. Listing skips files that fail to read. Saving creates
 * the directory and overwrites any earlier file for that URL and kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal partial class TicketStore(string? baseDirectory) : ITicketStore
{
    private const string AppTicketExtension = ".appticket";
    private const string LibTicketExtension = ".libticket";

    /// <summary>
    /// A null baseDirectory selects the default folder under local application data.
    /// </summary>
    private readonly string _baseDirectory = baseDirectory ??
        Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CynoNor", "Licensing", "Tickets", "v2"]);

    public AppTicket? GetAppTicket(string appUrl)
    {
        var fileName = GetFileName(appUrl, AppTicketExtension);
        var path = Path.Combine(_baseDirectory, fileName);

        // Only a missing file gives null. A file that exists but does not parse still throws, for
        // example TicketFormatException on a version mismatch.
        if (!File.Exists(path))
        {
            return null;
        }

        using var stream = File.OpenRead(path);
        return TicketSerializer.ReadAppTicket(stream);
    }

    public LibraryTicket? GetLibraryTicket(string appUrl)
    {
        var fileName = GetFileName(appUrl, LibTicketExtension);
        var path = Path.Combine(_baseDirectory, fileName);

        if (!File.Exists(path))
        {
            return null;
        }

        using var stream = File.OpenRead(path);
        return TicketSerializer.ReadLibraryTicket(stream);
    }

    public IReadOnlyCollection<AppTicket> GetAppTickets()
    {
        // With no directory there are no tickets yet, so an empty collection is returned instead
        // of letting EnumerateFiles throw.
        if (!Directory.Exists(_baseDirectory))
        {
            return [];
        }

        // Only files directly in the base directory whose names end in the app ticket extension
        // are read.
        return Directory.EnumerateFiles(_baseDirectory, $"*{AppTicketExtension}", SearchOption.TopDirectoryOnly)
            .Select(ticket =>
            {
                try
                {
                    using var stream = File.OpenRead(ticket);
                    return TicketSerializer.ReadAppTicket(stream);
                }
                catch
                {
                    // A failure reading one file, such as a wrong version or a truncated record,
                    // drops only that file and does not fail the whole listing.
                    return null;
                }
            })
            .Where(ticket => ticket is not null)
            .ToArray()!;
    }

    public IReadOnlyCollection<LibraryTicket> GetLibraryTickets()
    {
        if (!Directory.Exists(_baseDirectory))
        {
            return [];
        }

        return Directory.EnumerateFiles(_baseDirectory, $"*{LibTicketExtension}", SearchOption.TopDirectoryOnly)
            .Select(ticket =>
            {
                try
                {
                    using var stream = File.OpenRead(ticket);
                    return TicketSerializer.ReadLibraryTicket(stream);
                }
                catch
                {
                    return null;
                }
            })
            .Where(ticket => ticket is not null)
            .ToArray()!;
    }

    public void SaveAppTicket(string appUrl, AppTicket ticket)
    {
        // CreateDirectory does nothing when the folder already exists, so the first save also sets
        // up the store.
        Directory.CreateDirectory(_baseDirectory);
        var fileName = GetFileName(appUrl, AppTicketExtension);
        // FileMode.Create truncates an existing file, so saving replaces any earlier ticket for
        // this URL.
        using var stream = File.Open(Path.Combine(_baseDirectory, fileName), FileMode.Create, FileAccess.Write);
        TicketSerializer.WriteAppTicket(ticket, stream);
    }

    public void SaveLibraryTicket(string appUrl, LibraryTicket ticket)
    {
        Directory.CreateDirectory(_baseDirectory);
        var fileName = GetFileName(appUrl, LibTicketExtension);
        using var stream = File.Open(Path.Combine(_baseDirectory, fileName), FileMode.Create, FileAccess.Write);
        TicketSerializer.WriteLibraryTicket(ticket, stream);
    }

    public void DeleteAppTicket(string appUrl)
    {
        var fileName = GetFileName(appUrl, AppTicketExtension);
        var path = Path.Combine(_baseDirectory, fileName);
        // Deleting a ticket that is not stored does nothing.
        if (File.Exists(path))
            File.Delete(path);
    }

    public void DeleteLibraryTicket(string appUrl)
    {
        var fileName = GetFileName(appUrl, LibTicketExtension);
        var path = Path.Combine(_baseDirectory, fileName);
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Both lookup and save build names through this method, so the same URL always maps to the
    /// same file.
    /// </summary>
    private static string GetFileName(string input, string extension)
    {
        // The ToBase64 result has every '/' and '=' replaced by '_' before the extension is added.
        // For example, a result ending in "==" becomes one ending in "__.appticket".
        return ToBase64(input).Replace('/', '_').Replace('=', '_') + extension;
    }
}
