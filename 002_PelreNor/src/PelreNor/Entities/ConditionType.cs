/*
 * A lookup row pairing an integer id with a condition name.
 */
namespace PelreNor.Entities;

public class ConditionType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
