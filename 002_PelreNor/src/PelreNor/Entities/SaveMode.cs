namespace PelreNor.Entities;

/// <summary>
/// Which way a Save part is interpreted, stored on RollPart.SaveMode.
/// </summary>
public static class SaveMode
{
    /// <summary>
    /// The player rolls a save against DisplayName's DC - a monster's own Breath Weapon or
    /// Black Tentacles.
    /// </summary>
    public const string Impose = "Impose";

    /// <summary>The source is rolling a save against the player's class (Banishing Smite); its result is a pass/fail output rather than damage.</summary>
    public const string Make = "Make";
}
