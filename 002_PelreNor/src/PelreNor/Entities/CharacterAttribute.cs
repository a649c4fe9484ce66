/*
 * Links a character to an attribute id, with its score, whether the character is save-proficient
 * in it, and the shared sync fields.
 */
namespace PelreNor.Entities;

public class CharacterAttribute : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public Guid AttributeId { get; set; }
    public int Value { get; set; }
    public bool IsSaveProficient { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
