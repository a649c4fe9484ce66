/*
 * One participant in an encounter, linked to a character or an actor through optional ids. It
 * holds initiative, the roll behind it, and armor class. It also keeps accumulated turn time and a
 * turn count.
 */
namespace PelreNor.Entities;

public class EncounterCombatant : ISyncable
{
    public Guid Id { get; set; }
    public Guid EncounterId { get; set; }
    public Guid? CharacterId { get; set; }
    public Guid? ActorId { get; set; }
    public string Name { get; set; } = string.Empty;
    public double Initiative { get; set; }
    public int InitiativeRoll { get; set; }
    public int ArmorClass { get; set; }

    /// <summary>
    /// Both running totals, this one and TurnsTaken, carry the Monotonic marker.
    /// </summary>
    [Monotonic]
    public double TotalTurnSeconds { get; set; }

    [Monotonic]
    public int TurnsTaken { get; set; }

    public DateTime? TurnStartedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
