/*
 * Tests turning a filled PDF Character Sheet into a character in a temporary save. They also cover
 * fetching such a sheet over HTTP into a local file, and refusing bad addresses, server answers
 * and files. Each test builds its PDF with SheetPdf.Write from field name/value pairs, reads it
 * with Srd52CharacterSheet.TryRead, and hands the parsed sheet to CharacterImport.Apply against a
 * TempSave database. The download tests run a throwaway HttpListener from Serve on a loopback
 * port. Its answers depend only on the request path, and disposing the returned Server ends its
 * background loop.
 */
using System.Net;
using System.Net.Sockets;
using PelreNor.DataPortability;
using PelreNor.Rolling;

namespace Tests;

public class SheetImportTests
{
    /// <summary>
    /// Field names and values as a filled sheet carries them, odd spellings such as CHamod and an
    /// unnumbered first weapon name included. The asserts rely on particular entries: arrows appear
    /// twice (20, then lowercase 10) and are expected merged into one pack row of 30. The dagger's
    /// damage has no dice, only a flat 4. PerceptionProf E is expected to mean proficiency plus
    /// expertise.
    /// </summary>
    private static readonly (string, string)[] Fighter =
    [
        ("CharacterName", "Kestrel Vane"), ("CLASS LEVEL", "Fighter 5"), ("AC", "17"), ("MaxHP", "44"),
        ("Init", "+2"), ("Speed", "30 ft"), ("ProfBonus", "+3"), ("Total", "5d10"),
        ("STR", "16"), ("STRmod", "+3"), ("ST Strength", "+6"),
        ("DEX", "14"), ("DEXmod", "+2"), ("ST Dexterity", "+2"),
        ("CON", "15"), ("CONmod", "+2"), ("ST Constitution", "+5"),
        ("INT", "10"), ("INTmod", "+0"), ("ST Intelligence", "+0"),
        ("WIS", "12"), ("WISmod", "+1"), ("ST Wisdom", "+1"),
        ("CHA", "8"), ("CHamod", "-1"), ("ST Charisma", "-1"),
        ("AthleticsProf", "P"), ("PerceptionProf", "E"),
        ("RACE", "Human"), ("BACKGROUND", "Soldier"), ("Backstory", "Held the bridge at Varn."),
        ("Wpn Name", "Longsword"), ("Wpn1 AtkBonus", "+6"), ("Wpn1 Damage", "1d8 +3 Slashing"), ("Wpn Notes 1", "Versatile"),
        ("Wpn Name 2", "Dagger"), ("Wpn2 AtkBonus", "+5"), ("Wpn2 Damage", "4 Piercing"),
        ("Eq Name0", "Arrows"), ("Eq Qty0", "20"), ("Eq Name1", "Rope"), ("Eq Qty1", "1"),
        ("Eq Name2", "arrows"), ("Eq Qty2", "10"), ("Eq Name3", "Potion of Healing"), ("Eq Qty3", "2"),
        ("GP", "15"), ("SP", "0"),
    ];

    /// <summary>
    /// Imports the same sheet twice. The first pass has no character id and creates a character.
    /// The second pass goes into that character and must add back only what was removed in between.
    /// </summary>
    [Fact]
    public void ImportsSheetIntoNewCharacterThenAgainIntoSame()
    {
        using var save = new TempSave();
        using var db = save.Open();
        // TryRead's error text is the assert message, so a parse failure shows its reason.
        Assert.True(Srd52CharacterSheet.TryRead(SheetPdf.Write(Path.Combine(save.Root, "kestrel.pdf"), Fighter),
            out var sheet, out var error), error);

        // A null character id leads to a new character, as first.Created confirms below; the
        // sheet's own name is passed as the name.
        var first = CharacterImport.Apply(db, sheet!, null, sheet!.Name);

        Assert.True(first.Created);
        var c = db.Characters.Single(x => x.Id == first.CharacterId);
        // Class and level are split out of "Fighter 5", speed 30 out of "30 ft" and initiative 2
        // out of "+2". Hit die sides of 10 come from "5d10". The expected override of 0 means the
        // sheet's +3 bonus is not kept as an override.
        Assert.Equal(("Kestrel Vane", "Fighter", 5, 17, 44, 2, 30, 10, 0),
            (c.Name, c.Class, c.Level, c.ArmorClass, c.MaxHitPoints, c.InitiativeBonus, c.Speed, c.HitDieSides, c.ProficiencyBonusOverride));
        // Save proficiency is expected exactly where the ST value exceeds the modifier. Strength
        // is +6 against +3 and Constitution +5 against +2, while the other four saves equal their
        // modifiers.
        Assert.Equal([(16, true), (14, false), (15, true), (10, false), (12, false), (8, false)],
            new[] { "Str", "Dex", "Con", "Int", "Wis", "Cha" }
                .Select(a => CharacterStatsKit.Score(db, c, a)).Select(s => (s.Value, s.IsSaveProficient)));
        // Skills the sheet never names, such as Stealth, are still expected as rows with neither
        // flag set. P gives proficiency alone, and E gives expertise as well.
        var skills = db.CharacterSkills.Where(s => s.CharacterId == c.Id).ToDictionary(s => s.Name);
        Assert.Equal((true, false), (skills["Athletics"].IsProficient, skills["Athletics"].HasExpertise));
        Assert.Equal((true, true), (skills["Perception"].IsProficient, skills["Perception"].HasExpertise));
        Assert.Equal((false, false), (skills["Stealth"].IsProficient, skills["Stealth"].HasExpertise));
        var profile = db.CharacterProfiles.Single(p => p.CharacterId == c.Id);
        Assert.Equal(("Human", "Soldier", "Held the bridge at Varn."), (profile.Race, profile.Background, profile.Backstory));

        // Each weapon becomes a roll definition keyed by its name, with one part of kind Attack
        // and one of kind Damage.
        var plans = db.RollDefinitions.Where(d => d.CharacterId == c.Id).ToDictionary(d => d.Label);
        var sword = db.RollParts.Where(p => p.RollDefinitionId == plans["Longsword"].Id).ToDictionary(p => p.Kind);
        var dagger = db.RollParts.Where(p => p.RollDefinitionId == plans["Dagger"].Id).ToDictionary(p => p.Kind);
        Assert.Equal("Versatile", plans["Longsword"].Description);
        // "1d8 +3 Slashing" is expected split into dice, flat bonus and a lowercase damage type,
        // with DoubleDice on a crit. The dagger's "4 Piercing" has no dice, so its expression is
        // empty and its crit rule None.
        Assert.Equal((6, "1d8", 3, "slashing", "DoubleDice"), (sword["Attack"].FlatBonus, sword["Damage"].Expression,
            sword["Damage"].FlatBonus, sword["Damage"].DamageType, sword["Damage"].CritRule));
        Assert.Equal((5, "", 4, "piercing", "None"), (dagger["Attack"].FlatBonus, dagger["Damage"].Expression,
            dagger["Damage"].FlatBonus, dagger["Damage"].DamageType, dagger["Damage"].CritRule));
        // Every roll plan also gets exactly one on-sheet action of kind RollPlan pointing at it.
        Assert.All(plans.Values, d => Assert.Single(db.CharacterActions,
            a => a.CharacterId == c.Id && a.RollDefinitionId == d.Id && a.IsOnSheet && a.Kind == "RollPlan"));

        // The pack is keyed by name, so the two arrow rows must already be merged without regard
        // to case: 20 + 10 = 30 under the first spelling.
        var pack = db.ActorInventories.Where(i => i.ActorId == c.Id).ToDictionary(i => i.Name);
        Assert.Equal(["Arrows", "Potion of Healing", "Rope"], pack.Keys.Order());
        Assert.Equal((30, 2, 1), (pack["Arrows"].Count, pack["Potion of Healing"].Count, pack["Rope"].Count));
        // Rope has no counter. Arrows and potions are backed by counters whose counts match the
        // pack, and the potion's counter sits on the Health display tab.
        Assert.Null(pack["Rope"].CounterId);
        var counters = db.Counters.Where(k => k.CharacterId == c.Id).ToDictionary(k => k.Id);
        Assert.Equal((30, "Arrows"), (counters[pack["Arrows"].CounterId!.Value].Count, counters[pack["Arrows"].CounterId!.Value].Label));
        Assert.Equal((2, "Health"), (counters[pack["Potion of Healing"].CounterId!.Value].Count,
            counters[pack["Potion of Healing"].CounterId!.Value].DisplayTab));

        // 15 GP becomes a Gold holding with one audit entry that is not a transfer, its change and
        // balance both 15. The Single assert also shows that SP 0 leaves no audit row.
        var gold = db.Coinages.Single(k => k.Label == "Gold").Id;
        Assert.Equal(15, db.ActorCoinages.Single(h => h.ActorId == c.Id && h.CoinageId == gold).Quantity);
        var audit = Assert.Single(db.BankAudits, a => a.ActorId == c.Id);
        Assert.Equal((gold, 15, 15, false), (audit.CoinageId, audit.QuantityChange, audit.Balance, audit.IsTransfer));
        Assert.Contains("Created Kestrel Vane.", first.Notes);
        Assert.Contains("2 weapons written as rolls: Longsword, Dagger.", first.Notes);
        Assert.Contains("Counters keep the tally for: Arrows, Potion of Healing.", first.Notes);
        Assert.Contains("The purse holds 15 gp.", first.Notes);

        // The Rope was dropped from the pack since: the sheet brings it back with the sheet's count.
        (pack["Rope"].Count, pack["Rope"].DeletedUtc) = (0, DateTime.UtcNow);
        // The zeroed, deletion-stamped Rope is saved so the second import finds it gone from the
        // pack. The asserts then expect it back with the sheet's count of 1 and still three pack
        // rows in all.
        db.SaveChanges();

        // Passing the existing id imports into that character instead of creating another.
        var second = CharacterImport.Apply(db, sheet, c.Id, sheet.Name);

        Assert.False(second.Created);
        Assert.Equal(c.Id, second.CharacterId);
        // Nothing is duplicated by the re-import: there are still two roll definitions, each with
        // one Attack and one Damage part, and two actions.
        Assert.Equal(2, db.RollDefinitions.Count(d => d.CharacterId == c.Id));
        Assert.All(plans.Values, d => Assert.Equal(["Attack", "Damage"],
            db.RollParts.Where(p => p.RollDefinitionId == d.Id).Select(p => p.Kind).OrderBy(k => k).ToList()));
        Assert.Equal(2, db.CharacterActions.Count(a => a.CharacterId == c.Id));
        Assert.Equal(3, db.ActorInventories.Count(i => i.ActorId == c.Id));
        Assert.Equal(1, db.ActorInventories.Single(i => i.ActorId == c.Id && i.Name == "Rope").Count);
        Assert.Contains("1 item added to the pack: Rope.", second.Notes);
        // The purse already holds the sheet's 15 gp, so no second audit row and no purse note are
        // expected.
        Assert.Single(db.BankAudits, a => a.ActorId == c.Id);
        Assert.DoesNotContain(second.Notes, n => n.StartsWith("The purse"));
    }

    /// <summary>
    /// Serves a generated sheet from the local listener and downloads it. The saved copy must land
    /// in SheetDownload.Folder under the URL's last path segment and import like a local file.
    /// </summary>
    [Fact]
    public async Task FetchesSheetFromAddressIntoLocalPdf()
    {
        using var save = new TempSave();
        var pdf = File.ReadAllBytes(SheetPdf.Write(Path.Combine(save.Root, "served.pdf"), Fighter));
        using var server = Serve(_ => (200, "application/pdf", pdf));

        var fetched = await SheetDownload.FetchAsync(server.Prefix + "sheets/kestrel.pdf");

        Assert.True(fetched.Ok, fetched.Error);
        Assert.Equal(Path.Combine(SheetDownload.Folder, "kestrel.pdf"), fetched.Path);
        Assert.True(Srd52CharacterSheet.TryRead(fetched.Path, out var sheet, out var error), error);
        using var db = save.Open();
        var imported = CharacterImport.Apply(db, sheet!, null, sheet!.Name);
        Assert.Equal("Fighter", db.Characters.Single(c => c.Id == imported.CharacterId).Class);
        // Discard is expected to delete the downloaded file.
        SheetDownload.Discard(fetched.Path);
        Assert.False(File.Exists(fetched.Path));
    }

    /// <summary>
    /// Checks the error text for each refusal: a blank address, a non-web scheme, a non-PDF answer,
    /// an HTTP error status and an oversized body. It also covers a file that is not a PDF and a
    /// PDF with no filled fields.
    /// </summary>
    [Fact]
    public async Task RefusesBadAddressesAnswersAndFiles()
    {
        using var save = new TempSave();
        // One byte over the cap, and starting with the %PDF- header, so it is the size and not the
        // content that gets refused.
        var oversized = new byte[SheetDownload.MaximumBytes + 1];
        "%PDF-"u8.CopyTo(oversized);
        // The answer is chosen by path ending. missing.pdf gives a 404, big.pdf gives the
        // oversized PDF, and anything else gets an HTML page with status 200.
        using var server = Serve(path => path.EndsWith("missing.pdf")
            ? (404, "text/plain", "gone"u8.ToArray())
            : path.EndsWith("big.pdf") ? (200, "application/pdf", oversized)
            : (200, "text/html", "<html>about the sheet</html>"u8.ToArray()));

        // A whitespace-only address is treated as no address at all.
        Assert.Equal("Give the address of a PDF Character Sheet.", (await SheetDownload.FetchAsync("  ")).Error);
        Assert.StartsWith("Only web addresses can be fetched, and this one is ftp.",
            (await SheetDownload.FetchAsync("ftp://127.0.0.1/sheet.pdf")).Error);
        Assert.StartsWith("What came back is not a PDF.", (await SheetDownload.FetchAsync(server.Prefix + "page")).Error);
        Assert.StartsWith("The site answered 404 (Not Found).", (await SheetDownload.FetchAsync(server.Prefix + "missing.pdf")).Error);
        // A body that gives no length is still refused once it outgrows the cap.
        Assert.StartsWith("That is more than 32 MB", (await SheetDownload.FetchAsync(server.Prefix + "big.pdf")).Error);

        var notPdf = Path.Combine(save.Root, "notes.pdf");
        File.WriteAllText(notPdf, "just some notes");
        Assert.False(Srd52CharacterSheet.TryRead(notPdf, out var none, out var error));
        Assert.Null(none);
        Assert.StartsWith("The file could not be read as a PDF: ", error);

        // A sheet whose only fields are empty or "--" counts as having no filled fields.
        var blank = SheetPdf.Write(Path.Combine(save.Root, "blank.pdf"), ("CharacterName", ""), ("STR", "--"));
        Assert.False(Srd52CharacterSheet.TryRead(blank, out _, out error));
        Assert.Equal("No filled form fields were found. This does not look like a PDF Character Sheet.", error);
    }

    /// <summary>
    /// Holds the listener so that disposing it closes the listener. Closing makes the serving loop
    /// in Serve hit the exception it catches and return. It also carries the base URL that requests
    /// go to.
    /// </summary>
    private sealed class Server(HttpListener listener, string prefix) : IDisposable
    {
        public string Prefix { get; } = prefix;
        public void Dispose() => listener.Close();
    }

    /// <summary>Answers every request on a free 127.0.0.1 port with what <paramref name="answer"/> gives for its path.</summary>
    private static Server Serve(Func<string, (int Status, string Type, byte[] Body)> answer)
    {
        // Binding to port 0 lets the OS choose a free loopback port, which is read back and
        // released for HttpListener to claim.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        var prefix = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(prefix);
        listener.Start();
        // The loop runs in the background without being awaited and handles one request at a time.
        // It ends when a closed listener makes GetContextAsync throw.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
                // Only the absolute path reaches answer, so the host and any query string do not
                // change the reply.
                var (status, type, body) = answer(context.Request.Url!.AbsolutePath);
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        return new Server(listener, prefix);
    }
}
