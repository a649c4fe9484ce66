namespace CynoNor.Licensing;

/// <summary>
/// Specifies Avalonia subscription plans.
/// </summary>
internal enum AvaloniaLicenseSubscription
{
    /// <summary>
    /// Community License.
    /// </summary>
    Community = 1,

    /// <summary>
    /// Indie License.
    /// </summary>
    Indie = 2,

    /// <summary>
    /// Trial License.
    /// </summary>
    Trial = 3,

    /// <summary>
    /// Business License.
    /// </summary>
    Business = 4,

    /// <summary>
    /// Enterprise License.
    /// </summary>
    Enterprise = 5
}
