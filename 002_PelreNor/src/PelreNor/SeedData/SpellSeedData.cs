/*
 * Exposes one static, read-only array of Spell objects for program-wide use.
 */
using PelreNor.Entities;

namespace PelreNor.SeedData;

public static partial class SpellSeedData
{
    /// <summary>
    /// Readonly fixes only the array reference; its elements can still be replaced.
    /// </summary>
    public static readonly Spell[] All;
}
