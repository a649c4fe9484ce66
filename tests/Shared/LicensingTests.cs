/*
 * Tests for `TicketStore`, which saves, reads, lists and deletes app and library tickets as files
 * in a folder, and for RSA-PSS SHA-512 checks by `SignatureVerifier`. Each test instance gets a
 * fresh temp folder that `Dispose` removes. The version test alters saved files on disk and checks
 * that single reads throw while listings skip them.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

public sealed class LicensingTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form, 32 hex digits, makes the folder unique to this instance.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "tickets-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Checked first, since `Directory.Delete` throws on a missing folder.
        if (Directory.Exists(_directory))
        {
            Directory.Delete(_directory, recursive: true);
        }
    }

    [Fact]
    public void App_and_library_tickets_are_saved_read_listed_and_deleted()
    {
        var store = new TicketStore(_directory);
        Assert.Empty(store.GetAppTickets());

        // "???" encodes to "Pz8/": the file name must not take the slash as a folder.
        const string app = "https://a.test/app?q=???";
        var expire = DateTimeOffset.FromUnixTimeSeconds(LicenseTimestamps.ExpiryUnixSeconds);
        store.SaveAppTicket(app, new AppTicket { AppUrl = app, LicenseType = "Indie", Expire = expire });
        store.SaveAppTicket("https://b.test", new AppTicket { AppUrl = "https://b.test", LicenseType = "Trial", ErrorCode = "E42", LastUpdated = expire.AddDays(-1) });
        store.SaveLibraryTicket(app, new LibraryTicket { Holder = "Ana", Product = "Docs", IssuedAt = expire.AddYears(-1), ExpiresAt = expire });

        var read = store.GetAppTicket(app)!;
        // An unset ErrorCode reads back as "" and an unset LastUpdated as null.
        Assert.Equal((app, "Indie", "", expire, (DateTimeOffset?)null), (read.AppUrl, read.LicenseType, read.ErrorCode, read.Expire, read.LastUpdated));
        var trial = store.GetAppTicket("https://b.test")!;
        // Expire reads back as null when it was not saved.
        Assert.Equal(("E42", (DateTimeOffset?)null, expire.AddDays(-1)), (trial.ErrorCode, trial.Expire, trial.LastUpdated));
        var library = store.GetLibraryTicket(app)!;
        Assert.Equal(("Ana", "Docs", expire.AddYears(-1), expire), (library.Holder, library.Product, library.IssuedAt, library.ExpiresAt));
        // App and library tickets saved under the same key are listed separately: two app tickets,
        // one library ticket.
        Assert.Equal(2, store.GetAppTickets().Count);
        Assert.Single(store.GetLibraryTickets());

        store.DeleteAppTicket(app);
        Assert.Null(store.GetAppTicket(app));
        Assert.Equal("https://b.test", Assert.Single(store.GetAppTickets()).AppUrl);
        // Deleting the app ticket leaves the library ticket under the same key in place.
        Assert.NotNull(store.GetLibraryTicket(app));
        store.DeleteLibraryTicket(app);
        Assert.Empty(store.GetLibraryTickets());
    }

    [Fact]
    public void Ticket_files_of_another_version_are_refused()
    {
        var store = new TicketStore(_directory);
        store.SaveAppTicket("app", new AppTicket { AppUrl = "app" });
        store.SaveLibraryTicket("app", new LibraryTicket { Holder = "h" });
        foreach (var file in Directory.GetFiles(_directory))
        {
            var bytes = File.ReadAllBytes(file);
            // Overwrites the first four bytes of each ticket file with the little-endian integer
            // 2.
            BinaryPrimitives.WriteInt32LittleEndian(bytes, 2);
            File.WriteAllBytes(file, bytes);
        }

        Assert.Throws<TicketFormatException>(() => store.GetAppTicket("app"));
        Assert.Throws<TicketFormatException>(() => store.GetLibraryTicket("app"));
        // Listings skip refused files instead of throwing.
        Assert.Empty(store.GetAppTickets());
        Assert.Empty(store.GetLibraryTickets());
    }

    [Fact]
    public void Rsa_pss_sha512_signature_verifies_only_for_its_message()
    {
        using var rsa = RSA.Create(2048);
        var message = Encoding.UTF8.GetBytes("Indie licence for https://a.test");
        var signature = rsa.SignData(message, HashAlgorithmName.SHA512, RSASignaturePadding.Pss);
        // Only the public parameters go to the verifier; the private key signed the message.
        var key = rsa.ExportParameters(includePrivateParameters: false);

        Assert.True(SignatureVerifier.VerifySignature(key, message, signature));

        var changedMessage = (byte[])message.Clone();
        // Flipping the lowest bit of the first message byte must break verification.
        changedMessage[0] ^= 1;
        Assert.False(SignatureVerifier.VerifySignature(key, changedMessage, signature));

        var changedSignature = (byte[])signature.Clone();
        // Flipping the lowest bit of the last signature byte must break it too.
        changedSignature[^1] ^= 1;
        Assert.False(SignatureVerifier.VerifySignature(key, message, changedSignature));
    }
}
