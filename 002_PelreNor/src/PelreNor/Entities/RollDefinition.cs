/*
 * A named roll, owned by a character or by none when CharacterId is null. It sits in a group,
 * MainWeapon by default, and may have a counter label and a Restores flag.
 */
namespace PelreNor.Entities;

public class RollDefinition : ISyncable
{
    public Guid Id { get; set; }
    public Guid? CharacterId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Group { get; set; } = "MainWeapon";
    public string? CounterLabel { get; set; }
    public bool Restores { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
