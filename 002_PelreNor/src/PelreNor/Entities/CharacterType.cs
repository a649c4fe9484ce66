/*
 * A lookup row pairing an integer id with a name.
 */
namespace PelreNor.Entities;

public class CharacterType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
