/*
 * Records that a character knows a spell, with whether it is prepared, its action slot and an
 * optional roll definition or roll expression.
 */
namespace PelreNor.Entities;

public class KnownSpell : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public Guid SpellId { get; set; }
    public bool IsPrepared { get; set; }
    public int ActionSlot { get; set; }
    public Guid? RollDefinitionId { get; set; }
    public string? RollExpression { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
