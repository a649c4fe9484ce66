using System;

/// <summary>
/// A licence ticket of an application, as kept by <see cref="TicketStore"/>.
/// </summary>
internal class AppTicket
{
    /// <summary>
    /// Gets the address of the application.
    /// </summary>
    public string AppUrl { get; init; } = "";

    /// <summary>
    /// Gets the type of licence.
    /// </summary>
    public string LicenseType { get; init; } = "";

    /// <summary>
    /// Gets the error code of the last licence check; empty when there was none.
    /// </summary>
    public string ErrorCode { get; init; } = "";

    /// <summary>
    /// Gets when the licence expires.
    /// </summary>
    public DateTimeOffset? Expire { get; init; }

    /// <summary>
    /// Gets when the ticket was last updated.
    /// </summary>
    public DateTimeOffset? LastUpdated { get; init; }
}
