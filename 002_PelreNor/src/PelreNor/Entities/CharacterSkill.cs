/*
 * A character's skill, keyed by name rather than by id, with proficiency and expertise flags and
 * the shared sync fields.
 */
namespace PelreNor.Entities;

public class CharacterSkill : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsProficient { get; set; }
    public bool HasExpertise { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
