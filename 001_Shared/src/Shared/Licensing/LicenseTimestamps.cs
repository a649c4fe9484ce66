/// <summary>
/// Holds a fixed license expiry expressed in Unix seconds.
/// </summary>
internal static class LicenseTimestamps
{
    public const long ExpiryUnixSeconds = 1785456000L;
}
