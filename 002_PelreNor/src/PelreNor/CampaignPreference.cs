namespace PelreNor;

/// <summary>
/// The campaign this client was playing when it last switched, so the next start opens it
/// again. Kept per client, not synced, in a file in the save directory (<c>campaign.id</c>).
/// </summary>
public static class CampaignPreference
{
    private const string FileName = "campaign.id";

    /// <summary>The remembered campaign, or null when none was remembered or the file is unreadable.</summary>
    public static Guid? Read(string directory)
    {
        var path = Path.Combine(directory, FileName);
        try
        {
            return File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var id) ? id : null;
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static void Write(string directory, Guid campaignId) =>
        File.WriteAllText(Path.Combine(directory, FileName), campaignId.ToString());
}
