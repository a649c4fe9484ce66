/*
 * Stores app and library tickets keyed by an app URL string, with lookup, listing of all, saving
 * and deleting for each kind.
 */
using System.Collections.Generic;

internal interface ITicketStore
{
    AppTicket? GetAppTicket(string appUrl);

    LibraryTicket? GetLibraryTicket(string appUrl);

    IReadOnlyCollection<AppTicket> GetAppTickets();

    IReadOnlyCollection<LibraryTicket> GetLibraryTickets();

    void SaveAppTicket(string appUrl, AppTicket ticket);

    void SaveLibraryTicket(string appUrl, LibraryTicket ticket);

    void DeleteAppTicket(string appUrl);

    void DeleteLibraryTicket(string appUrl);
}
