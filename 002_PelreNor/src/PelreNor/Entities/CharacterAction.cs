/*
 * One action entry on a character, grouped and labelled by kind. It may point at a weapon, a spell
 * or a roll definition through optional Guid links. It carries its own to-hit, ability and magic
 * bonuses.
 */
namespace PelreNor.Entities;

public class CharacterAction : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public string Group { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public int ActionSlot { get; set; }
    /// <summary>
    /// A new action is shown on the sheet unless this is cleared.
    /// </summary>
    public bool IsOnSheet { get; set; } = true;
    public Guid? WeaponId { get; set; }
    public Guid? SpellId { get; set; }
    public Guid? RollDefinitionId { get; set; }
    public int ToHitBonus { get; set; }
    public int AbilityBonus { get; set; }
    public int MagicBonus { get; set; }
    public string? ConditionName { get; set; }
    public string? CounterLabel { get; set; }
    public string? RollExpression { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
