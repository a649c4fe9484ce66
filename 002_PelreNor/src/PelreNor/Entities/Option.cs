namespace PelreNor.Entities;

/// <summary>A named play option, such as Frenzied, with what it does.</summary>
public class Option
{
    /// <summary>
    /// This type carries no sync fields, unlike Condition and Spell.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
