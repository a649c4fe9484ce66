using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace PelreNor.DataPortability;

/// <summary>
/// Brings a character sheet to disk when the user typed an address.
/// </summary>
/// <remarks>
/// <para>
/// The address is resolved into an honest file first, so that everything
/// downstream reads a path exactly as it would after a file open.
/// </para>
/// <para>
/// That also keeps the trust boundary narrow. What is fetched is held, checked
/// to be a PDF, and handed over; nothing else about it is this code's business.
/// </para>
/// <para>
/// Downloads are capped rather than trusted to be a sensible size: an address
/// is typed as <c>http://anything.example/</c>, and <c>Content-Length</c> is
/// something the server states rather than something that is true.
/// </para>
/// </remarks>
public static class SheetDownload
{
    /// <summary>What every PDF file begins with, byte for byte.</summary>
    private static readonly byte[] PdfMagic = "%PDF-"u8.ToArray();

    /// <summary>
    /// The most that will be taken, so that pointing this at the wrong address
    /// fetches thirty-two megabytes rather than all there is.
    /// </summary>
    public const long MaximumBytes = 32L * 1024 * 1024;

    /// <summary>
    /// Where downloaded sheets are written. TEMP, because a downloaded sheet
    /// is discarded once it has been read.
    /// </summary>
    public static string Folder =>
        Path.Combine(Path.GetTempPath(), "GameAccountant", "sheets");

    /// <summary>
    /// One client, for the life of the process.
    /// </summary>
    /// <remarks>
    /// A client per fetch would open and discard a connection for each
    /// character scanned, which costs nothing to avoid.
    /// </remarks>
    private static readonly HttpClient Client = CreateClient();

    /// <summary>
    /// A timeout surfaces as an OperationCanceledException, which FetchAsync reports as the site
    /// taking too long.
    /// </summary>
    private static HttpClient CreateClient() => new()
    {
        Timeout = TimeSpan.FromSeconds(30),
        DefaultRequestHeaders =
        {
            // Some hosts refuse a request with no User-Agent at all.
            UserAgent = { new ProductInfoHeaderValue("GameAccountant", "1.0") },
            Accept = { new MediaTypeWithQualityHeaderValue("application/pdf") },
        },
    };

    /// <summary>
    /// Decide whether what was typed is an address at all, before any request
    /// is made. An obviously wrong answer is turned away with a reason rather
    /// than sent out to find out.
    /// </summary>
    public static bool TryParse(string typed, out Uri? address, out string error)
    {
        // Out values must be set on every path, so address stays null whenever false is returned.
        address = null;
        error = "";
        string text = typed.Trim();
        if (text.Length == 0)
        {
            error = "Give the address of a PDF Character Sheet.";
            return false;
        }

        // Someone will type 'character-sheets.example/sheet/42', and that
        // is what they meant.
        if (!text.Contains("://", StringComparison.Ordinal))
            text = "https://" + text;

        if (!Uri.TryCreate(text, UriKind.Absolute, out Uri? uri))
        {
            error = $"\"{typed.Trim()}\" is not an address.";
            return false;
        }

        // Only web addresses. A file is opened by the chooser.
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        {
            error = "Only web addresses can be fetched, and this one is "
                + $"{uri.Scheme}. Use the file chooser for a sheet already on "
                + "this machine.";
            return false;
        }

        address = uri;
        return true;
    }

    /// <summary>
    /// Fetch the sheet and put it somewhere a PDF reader can answer for it.
    /// </summary>
    public static async Task<SheetFetch> FetchAsync(
        string typed,
        CancellationToken cancellation = default)
    {
        // TryParse always sets address when it returns true, so the null-forgiving uses below
        // hold.
        if (!TryParse(typed, out Uri? address, out string parseError))
            return SheetFetch.Failed(parseError);

        try
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is not read until
            // the size checks allow it. Disposing the response on every exit also releases the
            // body.
            using var response = await Client.GetAsync(
                address!,
                HttpCompletionOption.ResponseHeadersRead,
                cancellation);

            if (!response.IsSuccessStatusCode)
            {
                return SheetFetch.Failed(
                    $"The site answered {(int)response.StatusCode} "
                    + $"({response.ReasonPhrase}). Check the address, and that "
                    + "the sheet is shared.");
            }

            // The server's own statement of the size, checked first so that an
            // obviously oversized file is never pulled down at all.
            if (response.Content.Headers.ContentLength is long stated
                && stated > MaximumBytes)
            {
                // Integer division: a stated 41,943,040 bytes reads as 40 MB, and 33.5 MB shows as
                // 33.
                return SheetFetch.Failed(
                    $"That is {stated / 1_048_576} MB, which is far "
                    + "larger than a character sheet. Check the address.");
            }

            // ReadCappedAsync stops one buffer past the cap at most. Any length over MaximumBytes
            // therefore means the body was cut short, so it is refused rather than saved
            // incomplete.
            byte[] bytes = await ReadCappedAsync(response, cancellation);
            if (bytes.Length > MaximumBytes)
            {
                return SheetFetch.Failed(
                    $"That is more than {MaximumBytes / 1_048_576} MB, which is far "
                    + "larger than a character sheet. Check the address.");
            }

            // Only the first five bytes are checked. An HTML page served with status 200 fails
            // here.
            if (bytes.Length < PdfMagic.Length
                || !bytes.AsSpan(0, PdfMagic.Length).SequenceEqual(PdfMagic))
            {
                return SheetFetch.Failed(
                    "What came back is not a PDF. Check the address points "
                    + "straight at the sheet rather than at a page about it.");
            }

            // The file name is what was asked for, so a sheet taken twice does
            // not pile up into two copies.
            string path = Path.Combine(Folder, FileNameFor(address!));
            // CreateDirectory does nothing when the folder already exists. It is needed on first
            // use, or after TEMP has been emptied.
            Directory.CreateDirectory(Folder);
            // An existing file at this path is overwritten. Different addresses that yield the
            // same file name share one path, and the later fetch replaces the earlier file.
            await File.WriteAllBytesAsync(path, bytes, cancellation);
            return SheetFetch.Landed(path);
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            // The filter keeps the client timeout apart from the caller's own cancellation, which
            // propagates as an exception.
            return SheetFetch.Failed("The site took too long to answer.");
        }
        catch (HttpRequestException ex)
        {
            // address is set here, because parsing succeeded before the try began.
            return SheetFetch.Failed($"Could not reach {address!.Host}: {ex.Message}");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Covers both creating the folder and writing the file.
            return SheetFetch.Failed($"Could not save the sheet: {ex.Message}");
        }
    }

    /// <summary>
    /// Read the body, but no further than <see cref="MaximumBytes"/>. The length
    /// checked above is the server's figure, and a chunked response does not
    /// give one at all.
    /// </summary>
    private static async Task<byte[]> ReadCappedAsync(
        HttpResponseMessage response,
        CancellationToken cancellation)
    {
        using Stream body = await response.Content.ReadAsStreamAsync(cancellation);
        // The whole body is held in memory. It is bounded by MaximumBytes plus one buffer, at most
        // 33,636,352 bytes.
        using var collected = new MemoryStream();
        var buffer = new byte[81_920];
        int read;
        while ((read = await body.ReadAsync(buffer, cancellation)) > 0)
        {
            collected.Write(buffer, 0, read);
            // Checked after each write, so the body is read no further than the first chunk that
            // passes the cap.
            if (collected.Length > MaximumBytes)
                break;
        }
        return collected.ToArray();
    }

    /// <summary>
    /// Take the name from the address, made safe for the file system.
    /// </summary>
    private static string FileNameFor(Uri address)
    {
        // LocalPath leaves out the query, so "/s/42.pdf?x=1" gives "42.pdf". A path ending in "/"
        // gives an empty name, which falls through to the default.
        string name = Path.GetFileName(address.LocalPath);
        // LocalPath is unescaped, so characters the file system rejects can appear and are
        // replaced with '_'.
        foreach (char invalid in Path.GetInvalidFileNameChars())
            name = name.Replace(invalid, '_');
        // "Sheet.PDF" is kept as it is. "42" or an empty name becomes "character-sheet.pdf".
        return name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
            ? name
            : "character-sheet.pdf";
    }

    /// <summary>
    /// Remove a fetched copy. Downloaded sheets accumulate in TEMP across runs,
    /// and an abandoned scan should not leave one behind.
    /// </summary>
    public static void Discard(string path)
    {
        try
        {
            // A file that is already gone is not an error, so Discard can be called more than once
            // for the same path.
            if (path.Length > 0 && File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // TEMP is cleaned up by Windows sooner or later, and failing to be
            // tidy must not be what the user is shown, especially not at the
            // moment of closing the window.
        }
    }
}
