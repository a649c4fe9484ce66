/*
 * Holds the six ability codes as short string constants, lists them in a fixed order in All, and
 * turns a code into its full name for display.
 */
namespace PelreNor.Entities;

public static class Ability
{
    public const string Strength = "Str";
    public const string Dexterity = "Dex";
    public const string Constitution = "Con";
    public const string Intelligence = "Int";
    public const string Wisdom = "Wis";
    public const string Charisma = "Cha";

    public static readonly string[] All = { Strength, Dexterity, Constitution, Intelligence, Wisdom, Charisma };

    /// <summary>
    /// The switch compares exactly, so an unknown code, or one in other casing such as "str", is
    /// returned unchanged.
    /// </summary>
    public static string Name(string ability) => ability switch
    {
        Strength => "Strength",
        Dexterity => "Dexterity",
        Constitution => "Constitution",
        Intelligence => "Intelligence",
        Wisdom => "Wisdom",
        Charisma => "Charisma",
        _ => ability,
    };
}
