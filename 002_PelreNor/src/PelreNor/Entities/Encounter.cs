/*
 * A numbered combat within a campaign that tracks the current round and which combatant is acting.
 */
namespace PelreNor.Entities;

public class Encounter : ISyncable, ICampaignScoped
{
    public Guid Id { get; set; }
    public Guid CampaignId { get; set; }
    public int Number { get; set; }
    /// <summary>
    /// Rounds count from one, so a new encounter starts in round 1.
    /// </summary>
    public int CurrentRound { get; set; } = 1;
    public Guid? CurrentCombatantId { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
