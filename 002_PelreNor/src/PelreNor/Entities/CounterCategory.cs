/*
 * Lists the tab names a counter can be placed on, in a fixed order, and maps each one to its
 * display text.
 */
namespace PelreNor.Entities;

public static class CounterCategory
{
    public const string Combat = "Combat";
    public const string Health = "Health";
    public const string AtEase = "AtEase";
    public const string All = "All";

    public static readonly string[] Choices = { Combat, Health, AtEase, All };

    /// <summary>
    /// Combat and Health display as they are, AtEase becomes "At Ease", All becomes "All Tabs", and
    /// any other value is returned unchanged.
    /// </summary>
    public static string Name(string category) => category switch
    {
        Combat => Combat,
        Health => Health,
        AtEase => "At Ease",
        All => "All Tabs",
        _ => category,
    };
}
