/*
 * Reads and writes app and library tickets as binary records through BinaryReader and
 * BinaryWriter. Each record starts with an Int32 version, then length-prefixed strings, then Int64
 * Unix-second times in which -1 stands for a missing value. Each read method must take fields in
 * the same order its write method puts them.
 */
using System;
using System.IO;
using CynoNor.Licensing;

internal static class TicketSerializer
{
    private const int Version = 1;

    public static AppTicket ReadAppTicket(Stream stream)
    {
        var reader = new BinaryReader(stream);

        // A version mismatch throws before any field is read. The reader is never disposed, so the
        // caller's stream stays open and remains the caller's to close.
        if (reader.ReadInt32() != Version)
        {
            throw new TicketFormatException(Strings.Exception_InvalidTicketData);
        }

        var ticket = new AppTicket
        {
            AppUrl = reader.ReadString(),
            LicenseType = reader.ReadString(),
            ErrorCode = reader.ReadString(),
            Expire = reader.ReadInt64() is var expire && expire < 0 ? null : DateTimeOffset.FromUnixTimeSeconds(expire),
            LastUpdated = reader.ReadInt64() is var lastUpdated && lastUpdated < 0 ? null : DateTimeOffset.FromUnixTimeSeconds(lastUpdated),
        };

        return ticket;
    }

    public static void WriteAppTicket(AppTicket ticket, Stream stream)
    {
        var writer = new BinaryWriter(stream);

        writer.Write(Version);
        // Null strings are written as empty, so they read back as "" rather than null.
        writer.Write(ticket.AppUrl ?? "");
        writer.Write(ticket.LicenseType ?? "");
        writer.Write(ticket.ErrorCode ?? "");
        // ToUnixTimeSeconds drops fractions of a second, and FromUnixTimeSeconds returns a zero
        // offset, so a time comes back in UTC and truncated to whole seconds.
        writer.Write(ticket.Expire?.ToUnixTimeSeconds() ?? -1L);
        writer.Write(ticket.LastUpdated?.ToUnixTimeSeconds() ?? -1L);

        // The writer is never disposed, so Flush is what pushes its buffered bytes into the
        // stream.
        writer.Flush();
    }

    public static LibraryTicket ReadLibraryTicket(Stream stream)
    {
        var reader = new BinaryReader(stream);

        if (reader.ReadInt32() != Version)
        {
            throw new TicketFormatException(Strings.Exception_InvalidTicketData);
        }

        // Field order here is Holder, Product, IssuedAt, ExpiresAt, the same order
        // WriteLibraryTicket uses.
        var ticket = new LibraryTicket
        {
            Holder = reader.ReadString(),
            Product = reader.ReadString(),
            IssuedAt = reader.ReadInt64() is var issuedAt && issuedAt < 0 ? null : DateTimeOffset.FromUnixTimeSeconds(issuedAt),
            ExpiresAt = reader.ReadInt64() is var expiresAt && expiresAt < 0 ? null : DateTimeOffset.FromUnixTimeSeconds(expiresAt),
        };

        return ticket;
    }

    public static void WriteLibraryTicket(LibraryTicket ticket, Stream stream)
    {
        var writer = new BinaryWriter(stream);

        writer.Write(Version);
        writer.Write(ticket.Holder ?? "");
        writer.Write(ticket.Product ?? "");
        writer.Write(ticket.IssuedAt?.ToUnixTimeSeconds() ?? -1L);
        writer.Write(ticket.ExpiresAt?.ToUnixTimeSeconds() ?? -1L);

        writer.Flush();
    }
}
