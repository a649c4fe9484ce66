/*
 * One ordered step of a roll definition. It holds a kind (Damage by default) and an expression,
 * plus ability, proficiency and flat bonuses. It also sets a trigger condition, crit rule,
 * scaling, repeat count and saving-throw settings. CloneFor copies these rule fields into a new
 * part under another definition.
 */
namespace PelreNor.Entities;

public class RollPart : ISyncable
{
    public Guid Id { get; set; }
    public Guid RollDefinitionId { get; set; }
    public int Order { get; set; }
    public string Kind { get; set; } = "Damage";
    public string Label { get; set; } = string.Empty;
    public string Expression { get; set; } = string.Empty;
    public string? Ability { get; set; }
    public bool AddAbilityModifier { get; set; }
    public bool AddProficiency { get; set; }
    public string? Skill { get; set; }
    public int FlatBonus { get; set; }
    public string? TriggerConditionName { get; set; }
    public string AppliesWhen { get; set; } = "Always";
    public bool UsesSpellAttack { get; set; }
    public bool UsesSpellcastingAbilityModifier { get; set; }
    /// <summary>
    /// Defaults to 1 rather than 0, so a part built without setting it keeps a repeat count of one.
    /// </summary>
    public int Repeat { get; set; } = 1;
    public string RepeatMode { get; set; } = "Combined";
    public string CritRule { get; set; } = "None";
    public string? CriticalExpression { get; set; }
    public string? DamageType { get; set; }
    public string ScalesWith { get; set; } = "None";
    public string? ScaleExpression { get; set; }
    public int ScaleRepeat { get; set; }
    public int ScaleFlatBonus { get; set; }
    public string SaveMode { get; set; } = "Impose";
    public string? SaveAbility { get; set; }
    public int SaveDc { get; set; }
    public bool HalfOnSave { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }

    /// <summary>
    /// The copy gets a new version 7 Guid, which is time-ordered, and points at definitionId.
    /// UpdatedUtc, OriginNodeId and DeletedUtc are not copied and stay at their defaults, so a
    /// caller that needs them must set them. Any rule property added to RollPart has to be added
    /// here too, or clones will quietly lose it.
    /// </summary>
    public RollPart CloneFor(Guid definitionId) => new()
    {
        Id = Guid.CreateVersion7(),
        RollDefinitionId = definitionId,
        Order = Order,
        Kind = Kind,
        Label = Label,
        Expression = Expression,
        Ability = Ability,
        AddAbilityModifier = AddAbilityModifier,
        AddProficiency = AddProficiency,
        Skill = Skill,
        FlatBonus = FlatBonus,
        TriggerConditionName = TriggerConditionName,
        AppliesWhen = AppliesWhen,
        UsesSpellAttack = UsesSpellAttack,
        UsesSpellcastingAbilityModifier = UsesSpellcastingAbilityModifier,
        Repeat = Repeat,
        RepeatMode = RepeatMode,
        CritRule = CritRule,
        CriticalExpression = CriticalExpression,
        DamageType = DamageType,
        ScalesWith = ScalesWith,
        ScaleExpression = ScaleExpression,
        ScaleRepeat = ScaleRepeat,
        ScaleFlatBonus = ScaleFlatBonus,
        SaveMode = SaveMode,
        SaveAbility = SaveAbility,
        SaveDc = SaveDc,
        HalfOnSave = HalfOnSave,
    };
}
