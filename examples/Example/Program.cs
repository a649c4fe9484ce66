/*
 * Runs a sequence of library calls inside one temporary folder and prints each result: HTML
 * converted to blocks, an app ticket's save, list and delete, an RSA signature check, and edits to
 * a character, money text, actors, a magic item and an inventory counter in a save. The finally
 * block removes the folder even if a step throws, so no run leaves files behind.
 */
using System.Security.Cryptography;
using System.Text;
using Avalonia.Controls.Documents.Primitives.DocumentNodes;
using Avalonia.Controls.Documents.Serialization.Authoring;
using Avalonia.Controls.Documents.Serialization.Html;
using Microsoft.Data.Sqlite;
using PelreNor;
using PelreNor.Entities;

// The library calls no Vault command reaches, each with what it gives; all in one temp folder.
var temp = Directory.CreateTempSubdirectory("example-").FullName;
try
{
    const string html = "<h1>Ledger</h1><p style=\"text-align: center\">Paid <b>58 gp</b> <span style=\"color: #aa0000\">in all</span>.</p><ul><li>Rope</li><li>Torches</li></ul>";
    // The tokenizer feeds the converter, and each top-level block is printed through Describe,
    // which recurses into list items.
    foreach (var block in new HtmlDocumentConverter(new HtmlTokenizer(html)).Convert().Blocks)
        Console.WriteLine($"HTML block:         {Describe(block)}");

    var store = new TicketStore(Path.Combine(temp, "tickets"));
    const string app = "https://example.org/vault";
    store.SaveAppTicket(app, new AppTicket { AppUrl = app, LicenseType = "Trial", Expire = new DateTimeOffset(2030, 1, 31, 0, 0, 0, TimeSpan.Zero) });
    var ticket = store.GetAppTicket(app);
    Console.WriteLine($"Ticket read back:   {ticket?.AppUrl}, {ticket?.LicenseType}, expires {ticket?.Expire:yyyy-MM-dd}");
    Console.WriteLine($"Tickets listed:     {store.GetAppTickets().Count}");
    store.DeleteAppTicket(app);
    // The null-conditional reads print "nothing" once the ticket is gone, rather than failing on a
    // null ticket.
    Console.WriteLine($"After delete:       read {store.GetAppTicket(app)?.AppUrl ?? "nothing"}, listed {store.GetAppTickets().Count}");

    using var rsa = RSA.Create(2048);
    var message = Encoding.UTF8.GetBytes("Boudicca owes the party 58 gp 7 sp.");
    var signature = rsa.SignData(message, HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
    // Only the public half of the key is exported, so the verifier must check the signature
    // without the private key.
    var key = rsa.ExportParameters(includePrivateParameters: false);
    Console.WriteLine($"Signature verifies: {SignatureVerifier.VerifySignature(key, message, signature)}");
    // This message differs from the signed one in a single digit, and the same signature is
    // checked against it.
    var changed = Encoding.UTF8.GetBytes("Boudicca owes the party 98 gp 7 sp.");
    Console.WriteLine($"Changed message:    {SignatureVerifier.VerifySignature(key, changed, signature)}");

    // This is set before the context is created, so anything the context keeps under this variable
    // stays inside the folder deleted at the end.
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp);
    using (var db = GameAccountantDbContext.CreateDefault())
    {
        var hero = db.Characters.Single(c => c.Name == "Boudicca");
        hero.MaxHitPoints = 30; // the seed leaves it 0
        hero.TempHitPoints = 5;
        var absorbed = HitPoints.Take(hero, 12);
        Console.WriteLine($"Take 12 (5 temp):   {absorbed} absorbed, damage {hero.Damage}, temp {hero.TempHitPoints}, current {HitPoints.Current(hero)}/{HitPoints.Maximum(hero)}");
        HitPoints.Heal(hero, 4);
        Console.WriteLine($"Heal 4:             damage {hero.Damage}, temp {hero.TempHitPoints}, current {HitPoints.Current(hero)}/{HitPoints.Maximum(hero)}");

        Console.WriteLine($"Format 5870 cp:     {ItemMoney.Format(5870)}");
        Console.WriteLine($"TryParse \"4s3c\":    {ItemMoney.TryParse("4s3c", out var copper)}, {copper} cp");
        Console.WriteLine($"TryParse \"lots\":    {ItemMoney.TryParse("lots", out copper)}, {copper} cp");

        Console.WriteLine($"Sunday's Party:     {StockActors.PartyFor(db, Campaign.SundayId)?.Name}");
        Console.WriteLine($"Sunday's GM:        {StockActors.GameMasterFor(db, Campaign.SundayId)?.Name}");

        var staff = db.AvailableItems.Single(i => i.Name == "Staff of Healing");
        Console.WriteLine($"Staff of Healing:   {MagicItemText.Describe(db.MagicItems.Single(m => m.Id == staff.MagicItemId))}");

        var potions = new ActorInventory { Id = Guid.NewGuid(), ActorId = hero.Id, Name = "Potions", Count = 5 };
        db.ActorInventories.Add(potions);
        // The counter is spent between Track and Untrack, and the next line prints what the stack
        // and the counter hold afterwards.
        var counter = InventoryCounters.Track(db, potions);
        Console.WriteLine($"Track 5 Potions:    counter '{counter.Label}' keeps {counter.Count}, stack now {potions.Count}");
        counter.Count--;
        InventoryCounters.Untrack(db, potions);
        Console.WriteLine($"Spend 1, untrack:   stack keeps {potions.Count}, counter retired {counter.DeletedUtc is not null}");
        // One save writes the hit point edits, the new stack and the counter changes together
        // before the context is disposed.
        db.SaveChanges();
    }
    // Pooled SQLite connections can keep the database file open, so they are cleared before the
    // recursive delete removes the folder.
    SqliteConnection.ClearAllPools();
}
finally
{
    Directory.Delete(temp, recursive: true);
}

// Each part of a paragraph's formatting is appended only when it is set, and any block type not
// matched here prints its type name.
static string Describe(BlockNode block) => block switch
{
    ParagraphNode p => $"paragraph \"{Text(p.Inlines)}\""
        + (p.TextElementFormatting.FontSize is { } size ? $", size {size}" : "")
        + (p.TextElementFormatting.FontWeight is { } weight ? $", {weight}" : "")
        + (p.BlockFormatting.TextAlignment is { } align ? $", {align}" : ""),
    ListNode l => $"{l.MarkerStyle} list of {l.Items.Count}: {string.Join("; ", l.Items.SelectMany(i => i.Blocks).Select(Describe))}",
    SectionNode s => $"section of {s.Blocks.Count}",
    TableNode t => $"table of {t.Rows.Count} rows",
    _ => block.GetType().Name,
};

// A span prints its foreground colour as eight hex digits; unmatched inlines print only their
// children's text.
static string Text(IEnumerable<InlineDraft> inlines) => string.Concat(inlines.Select(i => i switch
{
    RunInlineDraft run => run.Text,
    BoldInlineDraft => $"[bold {Text(i.Inlines)}]",
    SpanInlineDraft { TextElementFormatting.ForegroundArgb: { } argb } => $"[#{argb:X8} {Text(i.Inlines)}]",
    _ => Text(i.Inlines),
}));
