namespace CynoNor.Licensing;

/// <summary>
/// Messages of the licensing code.
/// </summary>
internal static class Strings
{
    /// <summary>
    /// The message for ticket data that cannot be read.
    /// </summary>
    public const string Exception_InvalidTicketData = "The ticket data is invalid or was written by another version.";
}
