/*
 * An extra damage term on a character, with a kind, an expression and a sort order. It can also
 * carry a separate critical expression and be triggered by a named condition or by a critical hit.
 */
namespace PelreNor.Entities;

public class DamageModifier : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string Expression { get; set; } = string.Empty;
    public int Order { get; set; }
    public string? CriticalExpression { get; set; }
    public string? TriggerConditionName { get; set; }
    public bool TriggerOnCritical { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
