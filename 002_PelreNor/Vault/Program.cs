/*
 * Runs a console front end over a game save. Main reads an optional port, opens the database,
 * starts the sync listener and peer discovery, then passes each line from standard input to
 * RunAsync. RunAsync splits the line with Words and chooses a command by the lower-cased first
 * word and the word count; any other shape prints the usage text. Act and ImportSheetAsync carry
 * the longer commands, and Find resolves a character name within the current campaign. I/O,
 * access, argument and database-update errors are printed as "error:" lines and the loop goes on.
 */
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using PelreNor.DataPortability;
using PelreNor.Entities;
using PelreNor.Rolling;
using PelreNor.Sync;

namespace PelreNor;

/// <summary>
/// The console start: opens the save, listens for peers and announces itself on the network, then
/// takes commands line by line from standard input until <c>quit</c> or the end of the input.
/// </summary>
public sealed class Vault(GameAccountantDbContext db, PeerDiscovery discovery, SyncService sync, TextWriter output)
{
    private const string Usage =
        "usage: sheet [character] | act <character> <entry> [slot level] | import-sheet <pdf file or web address> [character]" +
        " | export <file.xlsx> | import <file.xlsx> | peers | peer add|remove <host[:port]> | sync | campaign [name] | quit";

    public static async Task<int> Main(string[] args)
    {
        var port = SyncService.DefaultPort;
        // Only two shapes are accepted: no arguments, or exactly "--port N" where N parses as an
        // int. "--port 7000" sets port to 7000. "--port x" or "-p 7000" prints usage and exits
        // with 1.
        if (args.Length > 0 && !(args is ["--port", var typed] && int.TryParse(typed, out port)))
        {
            Console.Error.WriteLine("usage: Vault [--port N]");
            return 1;
        }

        // These using declarations are disposed in reverse order when Main returns: the sync
        // service first, then discovery, then the database.
        using var db = GameAccountantDbContext.CreateDefault();
        using var discovery = new PeerDiscovery(db.NodeId, port, GameAccountantDbContext.SaveDirectory);
        var listener = TcpListener.Create(port);
        // The sync service is given a factory for new contexts, not the db instance used by the
        // command loop.
        using var sync = new SyncService(db.NodeId, listener, GameAccountantDbContext.CreateDefault, discovery);
        sync.Activity += (_, line) => Console.WriteLine(line);
        listener.Start();
        sync.StartListening();
        discovery.Start();
        Console.WriteLine($"Vault {db.NodeId} listening on port {port}.");

        var vault = new Vault(db, discovery, sync, Console.Out);
        // A null from ReadLine (end of input) ends the loop, as does "quit" in any case with
        // surrounding spaces. Each command is awaited before the next line is read, so commands
        // never overlap.
        while (Console.ReadLine() is { } line && !line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
            await vault.RunAsync(line);
        return 0;
    }

    /// <summary>Carries out one command line, on the save as it is now.</summary>
    public async Task RunAsync(string line)
    {
        // An empty or whitespace-only line yields no words and is ignored.
        var words = Words(line);
        if (words.Count == 0)
            return;

        // What a sync merged since the last command is read afresh, not from tracked rows.
        db.ChangeTracker.Clear();
        try
        {
            // For example, "act Hero Bow 3" matches ("act", 4) only because "3" parses. "act Hero
            // Bow x" falls through to default and prints the usage text.
            switch (words[0].ToLowerInvariant(), words.Count)
            {
                case ("sheet", 1):
                    foreach (var character in db.Characters.Where(c => c.CampaignId == db.CurrentCampaignId).OrderBy(c => c.Name))
                        output.WriteLine(character.Name);
                    break;
                case ("sheet", 2):
                    if (Find(words[1]) is { } owner)
                        foreach (var entry in CharacterSheet.Entries(db, owner.Id))
                            output.WriteLine($"{entry.Group,-10} {entry.Kind,-9} {entry.Label}");
                    break;
                case ("act", 3):
                case ("act", 4) when int.TryParse(words[3], out _):
                    // The int.Parse here cannot fail, because the case guard has already parsed
                    // words[3]. With three words the slot level is null.
                    Act(words[1], words[2], words.Count == 4 ? int.Parse(words[3]) : null);
                    break;
                case ("import-sheet", 2 or 3):
                    // The optional third word names the character to import into.
                    await ImportSheetAsync(words[1], words.Count == 3 ? words[2] : null);
                    break;
                case ("export", 2):
                    SpreadsheetDataService.Export(db, words[1]);
                    output.WriteLine($"Exported the save to {words[1]}.");
                    break;
                case ("import", 2):
                    output.WriteLine($"{SpreadsheetDataService.Import(db, words[1])} rows imported.");
                    break;
                case ("peers", 1):
                    foreach (var peer in discovery.Peers)
                        output.WriteLine(peer.Display);
                    break;
                case ("peer", 3) when words[1].Equals("add", StringComparison.OrdinalIgnoreCase):
                    // The peer is added with the default port. A false result is reported as a
                    // failure to write the peer file.
                    output.WriteLine(discovery.AddManualPeer(words[2], SyncService.DefaultPort)
                        ? $"Added {words[2]}." : "The peer file could not be written.");
                    break;
                case ("peer", 3) when words[1].Equals("remove", StringComparison.OrdinalIgnoreCase):
                    // A port is split off at the last colon, unless the whole text is an IPv6
                    // address. "host:5000" removes host on port 5000. "::1" and "host:abc" are
                    // each removed whole with the default port. colon > 0 keeps a leading colon
                    // from yielding an empty host.
                    var colon = words[2].LastIndexOf(':');
                    var removed = colon > 0 && Uri.CheckHostName(words[2]) != UriHostNameType.IPv6
                        && int.TryParse(words[2][(colon + 1)..], out var port)
                        ? discovery.RemoveManualPeer(words[2][..colon], port)
                        : discovery.RemoveManualPeer(words[2], SyncService.DefaultPort);
                    output.WriteLine(removed ? $"Removed {words[2]}." : "The peer file could not be written.");
                    break;
                case ("sync", 1):
                    foreach (var result in await sync.SyncWithAllAsync())
                        output.WriteLine($"{result.Peer.Display}: {(result.Succeeded ? result.Merge : result.Error)}");
                    break;
                case ("campaign", 1):
                    foreach (var campaign in db.Campaigns.OrderBy(c => c.Name))
                        output.WriteLine((campaign.Id == db.CurrentCampaignId ? "* " : "  ") + campaign.Name);
                    break;
                case ("campaign", 2):
                    // All campaigns are loaded, and the case-insensitive name match runs in
                    // memory. If several names match, the first is taken.
                    var chosen = db.Campaigns.AsEnumerable()
                        .FirstOrDefault(c => c.Name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
                    if (chosen is null)
                    {
                        output.WriteLine($"There is no campaign named {words[1]}.");
                        break;
                    }
                    // The choice takes effect for this session and is also written to the save
                    // directory.
                    db.CurrentCampaignId = chosen.Id;
                    CampaignPreference.Write(GameAccountantDbContext.SaveDirectory, chosen.Id);
                    output.WriteLine($"Playing {chosen.Name}.");
                    break;
                default:
                    output.WriteLine(Usage);
                    break;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or DbUpdateException)
        {
            // Exceptions of other types are not caught here; they propagate out of RunAsync and
            // Main.
            output.WriteLine("error: " + ex.Message);
        }
    }

    /// <summary>Acts on one of a character's sheet entries, after switching a toggle's condition,
    /// and writes the outcome to the play log.</summary>
    private void Act(string name, string label, int? slotLevel)
    {
        if (Find(name) is not { } character)
            return;

        var entry = CharacterSheet.Entries(db, character.Id)
            .FirstOrDefault(e => e.Label.Equals(label, StringComparison.OrdinalIgnoreCase));
        // A missing entry comes back as the default value, whose Label is null.
        if (entry.Label is null)
        {
            output.WriteLine($"{character.Name} has no entry named {label}.");
            return;
        }

        // Only a toggle entry whose action names a condition switches that condition before
        // acting.
        if (entry.Kind == ActionKind.Toggle && entry.Action?.ConditionName is { } conditionName)
        {
            var condition = db.Conditions.FirstOrDefault(c => c.Name == conditionName);
            if (condition is null)
            {
                output.WriteLine($"There is no condition named {conditionName}.");
                return;
            }

            // IgnoreQueryFilters lets a row marked deleted be found and reused, not duplicated.
            // The first toggle adds a row ("on"). The next sets DeletedUtc ("off"), and the one
            // after clears it ("on").
            var held = db.ActorConditions.IgnoreQueryFilters()
                .FirstOrDefault(ac => ac.ActorId == character.Id && ac.ConditionId == condition.Id);
            if (held is null)
                db.ActorConditions.Add(new ActorCondition { Id = Guid.CreateVersion7(), ActorId = character.Id, ConditionId = condition.Id });
            else
                held.DeletedUtc = held.DeletedUtc is null ? DateTime.UtcNow : null;
            // held is null for a newly added row, which prints "on".
            output.WriteLine($"{conditionName} is {(held?.DeletedUtc is null ? "on" : "off")}.");
            db.SaveChanges();
        }

        // This set is read after the toggle is saved, so the action sees the condition's new
        // state.
        var active = (from held in db.ActorConditions
                      join condition in db.Conditions on held.ConditionId equals condition.Id
                      where held.ActorId == character.Id
                      select condition.Name).ToHashSet();
        var outcome = ActionRunner.Run(db, character, entry, active, slotLevel);
        output.WriteLine(outcome.Narrative);
        output.WriteLine(outcome.Summary);
        output.WriteLine(outcome.Detail);

        // The log keeps the narrative and the summary; the detail is only printed.
        db.ActionLogs.Add(new ActionLog
        {
            Id = Guid.CreateVersion7(),
            CharacterId = character.Id,
            Weapon = outcome.Label,
            TimestampUtc = DateTime.UtcNow,
            ResultsText = outcome.Narrative,
            SummaryMarkdown = outcome.Summary,
        });
        db.SaveChanges();
    }

    /// <summary>Imports a filled sheet, a file or a web address, into the named character or a new one.</summary>
    private async Task ImportSheetAsync(string source, string? name)
    {
        Character? target = null;
        // When a name is given but Find finds no character, Find has already printed a message, so
        // nothing is imported.
        if (name is not null && (target = Find(name)) is null)
            return;

        // An existing local path is read directly; anything else is fetched as a web address into
        // a downloaded copy.
        var fetched = File.Exists(source) ? null : await SheetDownload.FetchAsync(source);
        if (fetched is { Ok: false })
        {
            output.WriteLine(fetched.Error);
            return;
        }

        try
        {
            if (!Srd52CharacterSheet.TryRead(fetched?.Path ?? source, out var sheet, out var error))
            {
                output.WriteLine(error);
                return;
            }

            // sheet is non-null once TryRead succeeds. Without a target, the new character takes
            // the sheet's own name.
            foreach (var note in CharacterImport.Apply(db, sheet!, target?.Id, target?.Name ?? sheet!.Name).Notes)
                output.WriteLine(note);
        }
        finally
        {
            // The downloaded copy is discarded even when reading fails or throws.
            if (fetched is not null)
                SheetDownload.Discard(fetched.Path);
        }
    }

    /// <summary>The current campaign's character of that name, any case; says so when there is none.</summary>
    private Character? Find(string name)
    {
        // The campaign filter runs in the query, and the case-insensitive name match runs in
        // memory. The first match wins.
        var character = db.Characters.Where(c => c.CampaignId == db.CurrentCampaignId).AsEnumerable()
            .FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (character is null)
            output.WriteLine($"There is no character named {name}.");
        return character;
    }

    /// <summary>The words of a command line; a quoted argument keeps its spaces.</summary>
    private static List<string> Words(string line)
    {
        var words = new List<string>();
        for (var i = 0; i < line.Length; i++)
        {
            if (char.IsWhiteSpace(line[i]))
                continue;
            // A quoted word runs to the next quote, or to the end of the line if the quote is
            // never closed. An unquoted word ends at a space or tab. For example, act Hero "Long
            // Bow" gives act, Hero and Long Bow.
            var quoted = line[i] == '"';
            var start = quoted ? i + 1 : i;
            var end = quoted ? line.IndexOf('"', start) : line.IndexOfAny([' ', '\t'], start);
            if (end < 0)
                end = line.Length;
            words.Add(line[start..end]);
            // Setting i to end lets the loop's increment step past the closing quote or the
            // delimiter.
            i = end;
        }
        return words;
    }
}
