/*
 * Holds a library ticket's holder, product and optional issue and expiry times.
 */
using System;

internal class LibraryTicket
{
    public string Holder { get; init; } = "";

    public string Product { get; init; } = "";

    public DateTimeOffset? IssuedAt { get; init; }

    public DateTimeOffset? ExpiresAt { get; init; }
}
