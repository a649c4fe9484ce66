using System;

/// <summary>
/// The exception thrown when ticket data cannot be read, for example when it was written by another version.
/// </summary>
internal sealed class TicketFormatException(string message) : FormatException(message);
