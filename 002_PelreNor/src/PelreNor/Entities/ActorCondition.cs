/*
 * Links an actor to a condition by their two ids and carries sync metadata; it holds no other
 * data.
 */
using System.ComponentModel.DataAnnotations;

namespace PelreNor.Entities;

public class ActorCondition : ISyncable
{
    public Guid Id { get; set; }
    public Guid ActorId { get; set; }
    public Guid ConditionId { get; set; }

    // Sync engineering metadata
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
