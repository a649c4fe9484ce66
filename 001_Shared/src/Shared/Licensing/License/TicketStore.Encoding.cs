using System;
using System.Text;

internal partial class TicketStore
{
    /// <summary>
    /// Returns the Base64 form of the UTF-8 bytes of <paramref name="input"/>.
    /// </summary>
    private static string ToBase64(string input)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
    }
}
