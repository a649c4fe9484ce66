namespace PelreNor.Entities;

/// <summary>
/// A condition an actor can be in, by name. <see cref="ActorCondition"/> puts an actor in it.
/// </summary>
public class Condition : ISyncable
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// ConditionTypeId is a plain int rather than a Guid like the other keys.
    /// </summary>
    public int ConditionTypeId { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
