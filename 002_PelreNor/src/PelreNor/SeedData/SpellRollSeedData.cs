/*
 * Seeds a fixed catalog of spell rolls: one RollDefinition per spell, plus an ordered list of
 * RollPart steps (Attack, Save, Damage or Effect) tied to it by RollDefinitionId. The private Guid
 * fields are the shared keys. Each one serves as one definition's Id and as the RollDefinitionId
 * of that spell's parts, so the two arrays must agree. EnsureAll reads every stored definition and
 * part Id, including rows hidden by query filters, and inserts only the seed entries whose Id is
 * absent, definitions first and then parts. Rows already stored are never updated, so editing an
 * entry here changes nothing in a database that already holds its Id.
 */
namespace PelreNor.SeedData;

using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Static holder for the seed data and its insert routine; it is never instantiated. The arrays are
/// static readonly, which stops the fields from being reassigned but not their elements from being
/// changed, so any code that edits an entry alters what every later EnsureAll call inserts.
/// </summary>
public static class SpellRollSeedData
{
	/// <summary>
	/// The spell keys are literal Guids rather than generated ones, so each spell has the same key
	/// on every run; EnsureAll relies on that to recognise rows it seeded before, and a key that
	/// changed per run would be inserted again on each start. Acid Splash has a Dex Save, then 1d6
	/// acid Damage applying OnFailedSave, scaling by CharacterLevel with 1d6; its Save has no
	/// HalfOnSave.
	/// </summary>
	private static readonly Guid spellAcidSplash = Guid.Parse("d0000000-0000-0000-0000-000000000003");
	/// <summary>
	/// Chill Touch is a spell Attack followed by 1d10 necrotic Damage OnHit with CritRule
	/// DoubleDice, scaling by CharacterLevel with 1d10.
	/// </summary>
	private static readonly Guid spellChillTouch = Guid.Parse("d0000000-0000-0000-0000-000000000004");
	/// <summary>
	/// Eldritch Blast is a spell Attack followed by 1d10 force Damage OnHit with DoubleDice; unlike
	/// its neighbours, its Damage part carries no ScalesWith or ScaleExpression.
	/// </summary>
	private static readonly Guid spellEldritchBlast = Guid.Parse("d0000000-0000-0000-0000-000000000005");
	/// <summary>
	/// Fire Bolt is an Attack then 1d10 fire OnHit with DoubleDice, scaling by CharacterLevel with
	/// 1d10.
	/// </summary>
	private static readonly Guid spellFireBolt = Guid.Parse("d0000000-0000-0000-0000-000000000006");
	/// <summary>
	/// Mind Sliver has a single Damage part at Order 10: 1d6 psychic with no Attack, no Save and no
	/// AppliesWhen, scaling by CharacterLevel with 1d6.
	/// </summary>
	private static readonly Guid spellMindSliver = Guid.Parse("d0000000-0000-0000-0000-000000000007");
	/// <summary>
	/// Poison Spray is an Attack then 1d12 poison OnHit with DoubleDice, scaling by CharacterLevel
	/// with 1d12.
	/// </summary>
	private static readonly Guid spellPoisonSpray = Guid.Parse("d0000000-0000-0000-0000-000000000008");
	/// <summary>
	/// Produce Flame is an Attack then 1d8 fire OnHit with DoubleDice, scaling by CharacterLevel
	/// with 1d8.
	/// </summary>
	private static readonly Guid spellProduceFlame = Guid.Parse("d0000000-0000-0000-0000-000000000009");
	/// <summary>
	/// Ray of Frost is an Attack then 1d8 cold OnHit with DoubleDice, scaling by CharacterLevel
	/// with 1d8; no part holds the slowing effect named in its description.
	/// </summary>
	private static readonly Guid spellRayofFrost = Guid.Parse("d0000000-0000-0000-0000-00000000000a");
	/// <summary>
	/// Sacred Flame is a Dex Save without HalfOnSave, then 1d8 radiant OnFailedSave, scaling by
	/// CharacterLevel with 1d8.
	/// </summary>
	private static readonly Guid spellSacredFlame = Guid.Parse("d0000000-0000-0000-0000-00000000000b");
	/// <summary>
	/// Shocking Grasp is an Attack then 1d8 lightning OnHit with DoubleDice, scaling by
	/// CharacterLevel with 1d8.
	/// </summary>
	private static readonly Guid spellShockingGrasp = Guid.Parse("d0000000-0000-0000-0000-00000000000c");
	/// <summary>
	/// Sorcerous Burst is an Attack then 1d8 OnHit with DoubleDice. Its DamageType is the free-text
	/// string listing seven types after "chosen:", not a single type name, so a plain equality
	/// check against a name such as "fire" does not match it.
	/// </summary>
	private static readonly Guid spellSorcerousBurst = Guid.Parse("d0000000-0000-0000-0000-00000000000d");
	/// <summary>
	/// Starry Wisp is an Attack then 1d8 radiant OnHit with DoubleDice, scaling by CharacterLevel
	/// with 1d8.
	/// </summary>
	private static readonly Guid spellStarryWisp = Guid.Parse("d0000000-0000-0000-0000-00000000000e");
	/// <summary>
	/// Thorn Whip is an Attack then 1d6 piercing OnHit with DoubleDice, scaling by CharacterLevel
	/// with 1d6.
	/// </summary>
	private static readonly Guid spellThornWhip = Guid.Parse("d0000000-0000-0000-0000-00000000000f");
	/// <summary>
	/// Thunderclap is a Con Save without HalfOnSave, then 1d6 thunder OnFailedSave, scaling by
	/// CharacterLevel with 1d6.
	/// </summary>
	private static readonly Guid spellThunderclap = Guid.Parse("d0000000-0000-0000-0000-000000000010");
	/// <summary>
	/// Vicious Mockery is a Wis Save without HalfOnSave, then 1d6 psychic OnFailedSave, scaling by
	/// CharacterLevel with 1d6.
	/// </summary>
	private static readonly Guid spellViciousMockery = Guid.Parse("d0000000-0000-0000-0000-000000000011");
	/// <summary>
	/// Word of Radiance is a Con Save then 1d6 radiant OnFailedSave; it is the last definition
	/// whose parts scale by CharacterLevel.
	/// </summary>
	private static readonly Guid spellWordofRadiance = Guid.Parse("d0000000-0000-0000-0000-000000000012");
	/// <summary>
	/// Arms of Hadar is a Str Save without HalfOnSave, then 2d6 necrotic OnFailedSave. It is the
	/// first definition scaling by SlotLevel, here with 1d6; every SlotLevel part belongs to this
	/// entry or a later one, and every CharacterLevel part to an earlier one.
	/// </summary>
	private static readonly Guid spellArmsofHadar = Guid.Parse("d0000000-0000-0000-0000-000000000013");
	/// <summary>
	/// Bane has one part of Kind Effect, labelled "Bane die", rolling 1d4 with no Save part,
	/// DamageType or scaling fields.
	/// </summary>
	private static readonly Guid spellBane = Guid.Parse("d0000000-0000-0000-0000-000000000014");
	/// <summary>
	/// Bless has the same single-Effect shape as Bane, labelled "Bless die" and rolling 1d4.
	/// </summary>
	private static readonly Guid spellBless = Guid.Parse("d0000000-0000-0000-0000-000000000015");
	/// <summary>
	/// Burning Hands is a Dex Save with HalfOnSave, then 3d6 fire OnFailedSave, scaling by
	/// SlotLevel with 1d6; HalfOnSave sits on the Save part, never on the Damage part.
	/// </summary>
	private static readonly Guid spellBurningHands = Guid.Parse("d0000000-0000-0000-0000-000000000016");
	/// <summary>
	/// Chromatic Orb is an Attack then 3d8 OnHit with DoubleDice, with a "chosen:" DamageType
	/// listing six types, scaling by SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellChromaticOrb = Guid.Parse("d0000000-0000-0000-0000-000000000017");
	/// <summary>
	/// Cure Wounds has one Damage part with no DamageType: 2d8 with
	/// UsesSpellcastingAbilityModifier, scaling by SlotLevel with 2d8; its definition is one of the
	/// six with Restores true.
	/// </summary>
	private static readonly Guid spellCureWounds = Guid.Parse("d0000000-0000-0000-0000-000000000018");
	/// <summary>
	/// Dissonant Whispers is a Wis Save with HalfOnSave, then 3d6 psychic OnFailedSave, scaling by
	/// SlotLevel with 1d6.
	/// </summary>
	private static readonly Guid spellDissonantWhispers = Guid.Parse("d0000000-0000-0000-0000-000000000019");
	/// <summary>
	/// False Life has one Damage part, 2d4 with FlatBonus 4, scaling by SlotLevel through
	/// ScaleFlatBonus 5 and with no ScaleExpression; it is the only part here using either
	/// flat-bonus field.
	/// </summary>
	private static readonly Guid spellFalseLife = Guid.Parse("d0000000-0000-0000-0000-00000000001a");
	/// <summary>
	/// Guiding Bolt is an Attack then 4d6 radiant OnHit with DoubleDice, scaling by SlotLevel with
	/// 1d6.
	/// </summary>
	private static readonly Guid spellGuidingBolt = Guid.Parse("d0000000-0000-0000-0000-00000000001b");
	/// <summary>
	/// Hail of Thorns is a Dex Save with HalfOnSave, then 1d10 piercing OnFailedSave, scaling by
	/// SlotLevel with 1d10.
	/// </summary>
	private static readonly Guid spellHailofThorns = Guid.Parse("d0000000-0000-0000-0000-00000000001c");
	/// <summary>
	/// Healing Word has one Damage part with no DamageType, 2d4 plus the spellcasting ability
	/// modifier, scaling by SlotLevel with 2d4; its definition has Restores true.
	/// </summary>
	private static readonly Guid spellHealingWord = Guid.Parse("d0000000-0000-0000-0000-00000000001d");
	/// <summary>
	/// Hellish Rebuke is a Dex Save with HalfOnSave, then 2d10 fire OnFailedSave, scaling by
	/// SlotLevel with 1d10.
	/// </summary>
	private static readonly Guid spellHellishRebuke = Guid.Parse("d0000000-0000-0000-0000-00000000001e");
	/// <summary>
	/// Ice Knife has four parts: an Attack (Order 10), 1d10 piercing OnHit with DoubleDice and no
	/// scaling (20), a Dex Save without HalfOnSave (30), and 2d6 cold OnFailedSave scaling by
	/// SlotLevel with 1d6 (40). The "(shard)" and "(burst)" label suffixes tell the two pairs
	/// apart.
	/// </summary>
	private static readonly Guid spellIceKnife = Guid.Parse("d0000000-0000-0000-0000-00000000001f");
	/// <summary>
	/// Inflict Wounds is a Con Save with HalfOnSave, then 2d10 necrotic OnFailedSave, scaling by
	/// SlotLevel with 1d10.
	/// </summary>
	private static readonly Guid spellInflictWounds = Guid.Parse("d0000000-0000-0000-0000-000000000020");
	/// <summary>
	/// Ray of Sickness is an Attack then 2d8 poison OnHit with DoubleDice, scaling by SlotLevel
	/// with 1d8.
	/// </summary>
	private static readonly Guid spellRayofSickness = Guid.Parse("d0000000-0000-0000-0000-000000000021");
	/// <summary>
	/// Thunderwave is a Con Save with HalfOnSave, then 2d8 thunder OnFailedSave, scaling by
	/// SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellThunderwave = Guid.Parse("d0000000-0000-0000-0000-000000000022");
	/// <summary>
	/// Witch Bolt is an Attack then 2d12 lightning OnHit with DoubleDice, scaling by SlotLevel with
	/// 1d12.
	/// </summary>
	private static readonly Guid spellWitchBolt = Guid.Parse("d0000000-0000-0000-0000-000000000023");
	/// <summary>
	/// Cloud of Daggers has one Damage part of 4d4 slashing with no AppliesWhen, scaling by
	/// SlotLevel with 2d4.
	/// </summary>
	private static readonly Guid spellCloudofDaggers = Guid.Parse("d0000000-0000-0000-0000-000000000024");
	/// <summary>
	/// Cordon of Arrows has one Damage part of 2d4 piercing with no AppliesWhen and no scaling
	/// fields.
	/// </summary>
	private static readonly Guid spellCordonofArrows = Guid.Parse("d0000000-0000-0000-0000-000000000025");
	/// <summary>
	/// Dragon's Breath is a Dex Save with HalfOnSave, then 3d6 OnFailedSave with a "chosen:"
	/// DamageType of five types, scaling by SlotLevel with 1d6.
	/// </summary>
	private static readonly Guid spellDragonsBreath = Guid.Parse("d0000000-0000-0000-0000-000000000026");
	/// <summary>
	/// Flame Blade is an Attack then 3d6 fire OnHit with DoubleDice and
	/// UsesSpellcastingAbilityModifier, scaling by SlotLevel with 1d6.
	/// </summary>
	private static readonly Guid spellFlameBlade = Guid.Parse("d0000000-0000-0000-0000-000000000027");
	/// <summary>
	/// Flaming Sphere is a Dex Save with HalfOnSave, then 2d6 fire OnFailedSave, scaling by
	/// SlotLevel with 1d6.
	/// </summary>
	private static readonly Guid spellFlamingSphere = Guid.Parse("d0000000-0000-0000-0000-000000000028");
	/// <summary>
	/// Heat Metal has one Damage part of 2d8 fire with no Save or AppliesWhen, scaling by SlotLevel
	/// with 1d8.
	/// </summary>
	private static readonly Guid spellHeatMetal = Guid.Parse("d0000000-0000-0000-0000-000000000029");
	/// <summary>
	/// Melf's Acid Arrow has three parts: an Attack, 4d4 acid OnHit with DoubleDice, and a
	/// "(lingering)" 2d4 acid part that is also OnHit but has no CritRule. Both Damage parts scale
	/// by SlotLevel with 1d4.
	/// </summary>
	private static readonly Guid spellMelfsAcidArrow = Guid.Parse("d0000000-0000-0000-0000-00000000002a");
	/// <summary>
	/// Mind Spike is a Wis Save with HalfOnSave, then 3d8 psychic OnFailedSave, scaling by
	/// SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellMindSpike = Guid.Parse("d0000000-0000-0000-0000-00000000002b");
	/// <summary>
	/// Moonbeam is a Con Save with HalfOnSave, then 2d10 radiant OnFailedSave, scaling by SlotLevel
	/// with 1d10.
	/// </summary>
	private static readonly Guid spellMoonbeam = Guid.Parse("d0000000-0000-0000-0000-00000000002c");
	/// <summary>
	/// Phantasmal Force holds the only Int Save here, without HalfOnSave, then 2d8 psychic
	/// OnFailedSave with no scaling fields.
	/// </summary>
	private static readonly Guid spellPhantasmalForce = Guid.Parse("d0000000-0000-0000-0000-00000000002d");
	/// <summary>
	/// Prayer of Healing has one Damage part with no DamageType, 2d8 without the ability modifier,
	/// scaling by SlotLevel with 1d8; its definition has Restores true.
	/// </summary>
	private static readonly Guid spellPrayerofHealing = Guid.Parse("d0000000-0000-0000-0000-00000000002e");
	/// <summary>
	/// Scorching Ray has six parts, three Attack and Damage pairs labelled "Ray 1" to "Ray 3" at
	/// Orders 10 to 60. Each Damage part is 2d6 fire OnHit with DoubleDice and no scaling. All six
	/// share one RollDefinitionId, so only Order and Label pair each Damage part with its Attack.
	/// </summary>
	private static readonly Guid spellScorchingRay = Guid.Parse("d0000000-0000-0000-0000-00000000002f");
	/// <summary>
	/// Shatter is a Con Save with HalfOnSave, then 3d8 thunder OnFailedSave, scaling by SlotLevel
	/// with 1d8.
	/// </summary>
	private static readonly Guid spellShatter = Guid.Parse("d0000000-0000-0000-0000-000000000030");
	/// <summary>
	/// Spike Growth has one Damage part of 2d4 piercing with no AppliesWhen and no scaling fields.
	/// </summary>
	private static readonly Guid spellSpikeGrowth = Guid.Parse("d0000000-0000-0000-0000-000000000031");
	/// <summary>
	/// Spiritual Weapon is an Attack then 1d8 force OnHit with DoubleDice plus the spellcasting
	/// ability modifier, scaling by SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellSpiritualWeapon = Guid.Parse("d0000000-0000-0000-0000-000000000032");
	/// <summary>
	/// Aura of Vitality has one Damage part of 2d6 with no DamageType, modifier or scaling fields;
	/// its definition has Restores true.
	/// </summary>
	private static readonly Guid spellAuraofVitality = Guid.Parse("d0000000-0000-0000-0000-000000000033");
	/// <summary>
	/// Call Lightning is a Dex Save with HalfOnSave, then 3d10 lightning OnFailedSave, scaling by
	/// SlotLevel with 1d10.
	/// </summary>
	private static readonly Guid spellCallLightning = Guid.Parse("d0000000-0000-0000-0000-000000000034");
	/// <summary>
	/// Conjure Animals is a Dex Save with HalfOnSave, then 3d10 slashing OnFailedSave, scaling by
	/// SlotLevel with 1d10.
	/// </summary>
	private static readonly Guid spellConjureAnimals = Guid.Parse("d0000000-0000-0000-0000-000000000035");
	/// <summary>
	/// Conjure Barrage is a Dex Save with HalfOnSave, then 5d8 force OnFailedSave, scaling by
	/// SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellConjureBarrage = Guid.Parse("d0000000-0000-0000-0000-000000000036");
	/// <summary>
	/// Fireball is a Dex Save with HalfOnSave, then 8d6 fire OnFailedSave, scaling by SlotLevel
	/// with 1d6.
	/// </summary>
	private static readonly Guid spellFireball = Guid.Parse("d0000000-0000-0000-0000-000000000037");
	/// <summary>
	/// Glyph of Warding's parts are labelled "Explosive Rune" rather than with the definition's
	/// Label: a Dex Save with HalfOnSave, then 5d8 with a "chosen:" DamageType of five types,
	/// scaling by SlotLevel with 1d8.
	/// </summary>
	private static readonly Guid spellGlyphofWarding = Guid.Parse("d0000000-0000-0000-0000-000000000038");
	/// <summary>
	/// Lightning Bolt is a Dex Save with HalfOnSave, then 8d6 lightning OnFailedSave, scaling by
	/// SlotLevel with 1d6.
	/// </summary>
	private static readonly Guid spellLightningBolt = Guid.Parse("d0000000-0000-0000-0000-000000000039");
	/// <summary>
	/// Mass Healing Word has one Damage part with no DamageType, 2d4 plus the spellcasting ability
	/// modifier, scaling by SlotLevel with 1d4; its definition has Restores true.
	/// </summary>
	private static readonly Guid spellMassHealingWord = Guid.Parse("d0000000-0000-0000-0000-00000000003a");
	/// <summary>
	/// Spirit Guardians is a Wis Save with HalfOnSave, then 3d8 OnFailedSave scaling by SlotLevel
	/// with 1d8. Its DamageType "radiant or necrotic (your choice)" is free text in a different
	/// form from the "chosen:" prefix used elsewhere.
	/// </summary>
	private static readonly Guid spellSpiritGuardians = Guid.Parse("d0000000-0000-0000-0000-00000000003b");
	/// <summary>
	/// Vampiric Touch is an Attack then 3d6 necrotic OnHit with DoubleDice, scaling by SlotLevel
	/// with 1d6.
	/// </summary>
	private static readonly Guid spellVampiricTouch = Guid.Parse("d0000000-0000-0000-0000-00000000003c");
	/// <summary>
	/// Wind Wall is a Str Save with HalfOnSave, then 4d8 bludgeoning OnFailedSave with no scaling
	/// fields; it closes both arrays.
	/// </summary>
	private static readonly Guid spellWindWall = Guid.Parse("d0000000-0000-0000-0000-00000000003d");

	/// <summary>
	/// One definition per Guid field above, in the same order, each with Group "Spell". Restores is
	/// true on exactly six entries: Cure Wounds, False Life, Healing Word, Prayer of Healing, Aura
	/// of Vitality and Mass Healing Word. Their parts use Kind "Damage" with no DamageType, so in
	/// this data only Restores and the missing DamageType set them apart from harmful spells. Ids
	/// must stay unique here, because two entries sharing one would both be added and the context
	/// refuses to track two instances with the same key.
	/// </summary>
	public static readonly RollDefinition[] Definitions =
	[
		new()
		{
			// Id takes the named field rather than an inline literal because the parts below must
			// repeat the same value in RollDefinitionId; the same pattern holds for every entry.
			Id = spellAcidSplash,
			Label = "Acid Splash",
			Description = "Bubble of acid; target makes a Dexterity save or takes acid damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellChillTouch,
			Label = "Chill Touch",
			Description = "Melee spell attack; on hit deals necrotic damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellEldritchBlast,
			Label = "Eldritch Blast",
			Description = "Ranged spell attack; on hit deals force damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellFireBolt,
			Label = "Fire Bolt",
			Description = "Ranged spell attack; on hit deals fire damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellMindSliver,
			Label = "Mind Sliver",
			Description = "A stab at the mind; deals psychic damage automatically.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellPoisonSpray,
			Label = "Poison Spray",
			Description = "Ranged spell attack; on hit deals poison damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellProduceFlame,
			Label = "Produce Flame",
			Description = "Hurling the conjured flame is a ranged spell attack dealing fire damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellRayofFrost,
			Label = "Ray of Frost",
			Description = "Ranged spell attack; on hit deals cold damage and slows the target.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellSacredFlame,
			Label = "Sacred Flame",
			Description = "Target makes a Dexterity save, ignoring cover, or takes radiant damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellShockingGrasp,
			Label = "Shocking Grasp",
			Description = "Melee spell attack; on hit deals lightning damage and stops reactions.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellSorcerousBurst,
			Label = "Sorcerous Burst",
			Description = "Ranged spell attack; on hit deals damage of a chosen type.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellStarryWisp,
			Label = "Starry Wisp",
			Description = "Ranged spell attack; on hit deals radiant damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellThornWhip,
			Label = "Thorn Whip",
			Description = "Melee spell attack; on hit deals piercing damage and can drag the target closer.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellThunderclap,
			Label = "Thunderclap",
			Description = "Nearby creatures take thunder damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellViciousMockery,
			Label = "Vicious Mockery",
			Description = "Target makes a Wisdom save or takes psychic damage and is distracted.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellWordofRadiance,
			Label = "Word of Radiance",
			Description = "Nearby chosen creatures take radiant damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellArmsofHadar,
			Label = "Arms of Hadar",
			Description = "Dark tendrils burst from you; nearby creatures take necrotic damage on a failed Strength save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellBane,
			Label = "Bane",
			Description = "Up to three targets subtract 1d4 from attack rolls and saves on a failed Charisma save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellBless,
			Label = "Bless",
			Description = "Up to three allies add 1d4 to attack rolls and saves for the duration.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellBurningHands,
			Label = "Burning Hands",
			Description = "A cone of fire; each creature inside makes a Dexterity save, taking half damage on a success.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellChromaticOrb,
			Label = "Chromatic Orb",
			Description = "Ranged spell attack; on hit deals damage of a chosen type.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellCureWounds,
			Label = "Cure Wounds",
			Description = "Touched creature regains hit points.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellDissonantWhispers,
			Label = "Dissonant Whispers",
			Description = "Target makes a Wisdom save, taking psychic damage (half on success) and fleeing on a failure.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellFalseLife,
			Label = "False Life",
			Description = "Grants temporary hit points on cast.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellGuidingBolt,
			Label = "Guiding Bolt",
			Description = "Ranged spell attack; on hit deals radiant damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellHailofThorns,
			Label = "Hail of Thorns",
			Description = "Thorns burst from a ranged weapon hit; nearby creatures take piercing damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellHealingWord,
			Label = "Healing Word",
			Description = "Heals a creature at range.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellHellishRebuke,
			Label = "Hellish Rebuke",
			Description = "Reactive column of fire; target takes fire damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellIceKnife,
			Label = "Ice Knife",
			Description = "A shard of ice is a ranged spell attack, followed by an icy burst that always forces a Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellInflictWounds,
			Label = "Inflict Wounds",
			Description = "Touch spell; target takes necrotic damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellRayofSickness,
			Label = "Ray of Sickness",
			Description = "Ranged spell attack; on hit deals poison damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellThunderwave,
			Label = "Thunderwave",
			Description = "A wave of thunderous force; nearby creatures take thunder damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellWitchBolt,
			Label = "Witch Bolt",
			Description = "Ranged spell attack; on hit, a sustained arc of lightning deals damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellCloudofDaggers,
			Label = "Cloud of Daggers",
			Description = "Spinning daggers automatically damage anyone who enters the area.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellCordonofArrows,
			Label = "Cordon of Arrows",
			Description = "Warded ammunition automatically fires at intruders.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellDragonsBreath,
			Label = "Dragon's Breath",
			Description = "The touched creature can exhale a cone of a chosen damage type; targets take damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellFlameBlade,
			Label = "Flame Blade",
			Description = "Melee spell attack with a conjured blade of fire.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellFlamingSphere,
			Label = "Flaming Sphere",
			Description = "A rolling sphere of fire; creatures that end their turn near it take fire damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellHeatMetal,
			Label = "Heat Metal",
			Description = "Heats a metal object; anyone touching it automatically takes fire damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellMelfsAcidArrow,
			Label = "Melf's Acid Arrow",
			Description = "Ranged spell attack; on hit deals acid damage, plus lingering acid damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellMindSpike,
			Label = "Mind Spike",
			Description = "Target takes psychic damage on a failed Wisdom save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellMoonbeam,
			Label = "Moonbeam",
			Description = "A cylinder of pale light; creatures inside take radiant damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellPhantasmalForce,
			Label = "Phantasmal Force",
			Description = "An illusion that can inflict psychic damage on a failed Intelligence save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellPrayerofHealing,
			Label = "Prayer of Healing",
			Description = "Restores hit points to up to five creatures after a ten-minute ritual.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellScorchingRay,
			Label = "Scorching Ray",
			Description = "Three fiery rays, each its own ranged spell attack.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellShatter,
			Label = "Shatter",
			Description = "A loud, ringing noise; creatures in the area take thunder damage on a failed Constitution save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellSpikeGrowth,
			Label = "Spike Growth",
			Description = "Spiked terrain automatically damages creatures moving through it.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellSpiritualWeapon,
			Label = "Spiritual Weapon",
			Description = "A spectral weapon makes a melee spell attack, dealing force damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellAuraofVitality,
			Label = "Aura of Vitality",
			Description = "Restores hit points to one nearby creature as an action on each of your turns.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellCallLightning,
			Label = "Call Lightning",
			Description = "Calls down a bolt of lightning; the target takes lightning damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellConjureAnimals,
			Label = "Conjure Animals",
			Description = "A spectral pack of animals attacks a creature nearby, which takes damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellConjureBarrage,
			Label = "Conjure Barrage",
			Description = "A volley of spectral weapons in a cone; creatures inside take damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellFireball,
			Label = "Fireball",
			Description = "A fiery explosion; creatures in the area take fire damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellGlyphofWarding,
			Label = "Glyph of Warding",
			Description = "The explosive-rune form of the glyph; creatures nearby take damage of a chosen type on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellLightningBolt,
			Label = "Lightning Bolt",
			Description = "A line of lightning; creatures in the area take lightning damage on a failed Dexterity save.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellMassHealingWord,
			Label = "Mass Healing Word",
			Description = "Heals up to six creatures at range as a bonus action.",
			Group = "Spell",
			Restores = true
		},
		new()
		{
			Id = spellSpiritGuardians,
			Label = "Spirit Guardians",
			Description = "Protective spirits; creatures that fail a Wisdom save take damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellVampiricTouch,
			Label = "Vampiric Touch",
			Description = "Melee spell attack that drains life; on hit deals necrotic damage.",
			Group = "Spell",
			Restores = false
		},
		new()
		{
			Id = spellWindWall,
			Label = "Wind Wall",
			Description = "A wall of wind; creatures in its area take bludgeoning damage on a failed Strength save.",
			Group = "Spell",
			Restores = false
		},
	];

	/// <summary>
	/// Parts follow a few shapes keyed by Kind. Attack with UsesSpellAttack is followed by Damage
	/// with AppliesWhen OnHit and usually CritRule DoubleDice. Save with SaveAbility (Str, Dex,
	/// Con, Int or Wis) and optional HalfOnSave is followed by Damage with AppliesWhen
	/// OnFailedSave. A lone Damage part has no AppliesWhen, and Effect rolls a bare die. Within a
	/// definition, Order runs 10, 20, 30 and so on, which leaves room to slot a step between two
	/// others without renumbering.
	/// </summary>
	public static readonly RollPart[] Parts =
	[
		new()
		{
			// Part Ids are inline literals because nothing else in the file refers to them;
			// EnsureAll compares them against stored part Ids, so changing one makes the part
			// count as missing and inserts it again under the new key. Like every Save part here,
			// this one has no Expression; the roll values sit on the Damage part that follows.
			Id = Guid.Parse("85000000-0000-0000-0000-000000000013"),
			RollDefinitionId = spellAcidSplash,
			Order = 10,
			Kind = "Save",
			Label = "Acid Splash",
			SaveAbility = "Dex",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000014"),
			RollDefinitionId = spellAcidSplash,
			Order = 20,
			Kind = "Damage",
			Label = "Acid Splash",
			Expression = "1d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "acid",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000015"),
			RollDefinitionId = spellChillTouch,
			Order = 10,
			Kind = "Attack",
			Label = "Chill Touch",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000016"),
			RollDefinitionId = spellChillTouch,
			Order = 20,
			Kind = "Damage",
			Label = "Chill Touch",
			Expression = "1d10",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "necrotic",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000017"),
			RollDefinitionId = spellEldritchBlast,
			Order = 10,
			Kind = "Attack",
			Label = "Eldritch Blast",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000018"),
			RollDefinitionId = spellEldritchBlast,
			Order = 20,
			Kind = "Damage",
			Label = "Eldritch Blast",
			Expression = "1d10",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "force",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000019"),
			RollDefinitionId = spellFireBolt,
			Order = 10,
			Kind = "Attack",
			Label = "Fire Bolt",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001a"),
			RollDefinitionId = spellFireBolt,
			Order = 20,
			Kind = "Damage",
			Label = "Fire Bolt",
			Expression = "1d10",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001b"),
			RollDefinitionId = spellMindSliver,
			Order = 10,
			Kind = "Damage",
			Label = "Mind Sliver",
			Expression = "1d6",
			DamageType = "psychic",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001c"),
			RollDefinitionId = spellPoisonSpray,
			Order = 10,
			Kind = "Attack",
			Label = "Poison Spray",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001d"),
			RollDefinitionId = spellPoisonSpray,
			Order = 20,
			Kind = "Damage",
			Label = "Poison Spray",
			Expression = "1d12",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "poison",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d12",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001e"),
			RollDefinitionId = spellProduceFlame,
			Order = 10,
			Kind = "Attack",
			Label = "Produce Flame",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000001f"),
			RollDefinitionId = spellProduceFlame,
			Order = 20,
			Kind = "Damage",
			Label = "Produce Flame",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000020"),
			RollDefinitionId = spellRayofFrost,
			Order = 10,
			Kind = "Attack",
			Label = "Ray of Frost",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000021"),
			RollDefinitionId = spellRayofFrost,
			Order = 20,
			Kind = "Damage",
			Label = "Ray of Frost",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "cold",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000022"),
			RollDefinitionId = spellSacredFlame,
			Order = 10,
			Kind = "Save",
			Label = "Sacred Flame",
			SaveAbility = "Dex",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000023"),
			RollDefinitionId = spellSacredFlame,
			Order = 20,
			Kind = "Damage",
			Label = "Sacred Flame",
			Expression = "1d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "radiant",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000024"),
			RollDefinitionId = spellShockingGrasp,
			Order = 10,
			Kind = "Attack",
			Label = "Shocking Grasp",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000025"),
			RollDefinitionId = spellShockingGrasp,
			Order = 20,
			Kind = "Damage",
			Label = "Shocking Grasp",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "lightning",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000026"),
			RollDefinitionId = spellSorcerousBurst,
			Order = 10,
			Kind = "Attack",
			Label = "Sorcerous Burst",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000027"),
			RollDefinitionId = spellSorcerousBurst,
			Order = 20,
			Kind = "Damage",
			Label = "Sorcerous Burst",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "chosen: acid/cold/fire/lightning/poison/psychic/thunder",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000028"),
			RollDefinitionId = spellStarryWisp,
			Order = 10,
			Kind = "Attack",
			Label = "Starry Wisp",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000029"),
			RollDefinitionId = spellStarryWisp,
			Order = 20,
			Kind = "Damage",
			Label = "Starry Wisp",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "radiant",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002a"),
			RollDefinitionId = spellThornWhip,
			Order = 10,
			Kind = "Attack",
			Label = "Thorn Whip",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002b"),
			RollDefinitionId = spellThornWhip,
			Order = 20,
			Kind = "Damage",
			Label = "Thorn Whip",
			Expression = "1d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "piercing",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002c"),
			RollDefinitionId = spellThunderclap,
			Order = 10,
			Kind = "Save",
			Label = "Thunderclap",
			SaveAbility = "Con",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002d"),
			RollDefinitionId = spellThunderclap,
			Order = 20,
			Kind = "Damage",
			Label = "Thunderclap",
			Expression = "1d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "thunder",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002e"),
			RollDefinitionId = spellViciousMockery,
			Order = 10,
			Kind = "Save",
			Label = "Vicious Mockery",
			SaveAbility = "Wis",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000002f"),
			RollDefinitionId = spellViciousMockery,
			Order = 20,
			Kind = "Damage",
			Label = "Vicious Mockery",
			Expression = "1d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "psychic",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000030"),
			RollDefinitionId = spellWordofRadiance,
			Order = 10,
			Kind = "Save",
			Label = "Word of Radiance",
			SaveAbility = "Con",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000031"),
			RollDefinitionId = spellWordofRadiance,
			Order = 20,
			Kind = "Damage",
			Label = "Word of Radiance",
			Expression = "1d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "radiant",
			ScalesWith = "CharacterLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000032"),
			RollDefinitionId = spellArmsofHadar,
			Order = 10,
			Kind = "Save",
			Label = "Arms of Hadar",
			SaveAbility = "Str",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000033"),
			RollDefinitionId = spellArmsofHadar,
			Order = 20,
			Kind = "Damage",
			Label = "Arms of Hadar",
			Expression = "2d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "necrotic",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000034"),
			RollDefinitionId = spellBane,
			Order = 10,
			Kind = "Effect",
			Label = "Bane die",
			Expression = "1d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000035"),
			RollDefinitionId = spellBless,
			Order = 10,
			Kind = "Effect",
			Label = "Bless die",
			Expression = "1d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000036"),
			RollDefinitionId = spellBurningHands,
			Order = 10,
			Kind = "Save",
			Label = "Burning Hands",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000037"),
			RollDefinitionId = spellBurningHands,
			Order = 20,
			Kind = "Damage",
			Label = "Burning Hands",
			Expression = "3d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "fire",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000038"),
			RollDefinitionId = spellChromaticOrb,
			Order = 10,
			Kind = "Attack",
			Label = "Chromatic Orb",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000039"),
			RollDefinitionId = spellChromaticOrb,
			Order = 20,
			Kind = "Damage",
			Label = "Chromatic Orb",
			Expression = "3d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "chosen: acid/cold/fire/lightning/poison/thunder",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003a"),
			RollDefinitionId = spellCureWounds,
			Order = 10,
			Kind = "Damage",
			Label = "Cure Wounds",
			Expression = "2d8",
			UsesSpellcastingAbilityModifier = true,
			ScalesWith = "SlotLevel",
			ScaleExpression = "2d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003b"),
			RollDefinitionId = spellDissonantWhispers,
			Order = 10,
			Kind = "Save",
			Label = "Dissonant Whispers",
			SaveAbility = "Wis",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003c"),
			RollDefinitionId = spellDissonantWhispers,
			Order = 20,
			Kind = "Damage",
			Label = "Dissonant Whispers",
			Expression = "3d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "psychic",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003d"),
			RollDefinitionId = spellFalseLife,
			Order = 10,
			Kind = "Damage",
			Label = "False Life",
			Expression = "2d4",
			FlatBonus = 4,
			ScalesWith = "SlotLevel",
			ScaleFlatBonus = 5,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003e"),
			RollDefinitionId = spellGuidingBolt,
			Order = 10,
			Kind = "Attack",
			Label = "Guiding Bolt",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000003f"),
			RollDefinitionId = spellGuidingBolt,
			Order = 20,
			Kind = "Damage",
			Label = "Guiding Bolt",
			Expression = "4d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "radiant",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000040"),
			RollDefinitionId = spellHailofThorns,
			Order = 10,
			Kind = "Save",
			Label = "Hail of Thorns",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000041"),
			RollDefinitionId = spellHailofThorns,
			Order = 20,
			Kind = "Damage",
			Label = "Hail of Thorns",
			Expression = "1d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "piercing",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000042"),
			RollDefinitionId = spellHealingWord,
			Order = 10,
			Kind = "Damage",
			Label = "Healing Word",
			Expression = "2d4",
			UsesSpellcastingAbilityModifier = true,
			ScalesWith = "SlotLevel",
			ScaleExpression = "2d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000043"),
			RollDefinitionId = spellHellishRebuke,
			Order = 10,
			Kind = "Save",
			Label = "Hellish Rebuke",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000044"),
			RollDefinitionId = spellHellishRebuke,
			Order = 20,
			Kind = "Damage",
			Label = "Hellish Rebuke",
			Expression = "2d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "fire",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000045"),
			RollDefinitionId = spellIceKnife,
			Order = 10,
			Kind = "Attack",
			Label = "Ice Knife (shard)",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000046"),
			RollDefinitionId = spellIceKnife,
			Order = 20,
			Kind = "Damage",
			Label = "Ice Knife (shard)",
			Expression = "1d10",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "piercing",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000047"),
			RollDefinitionId = spellIceKnife,
			Order = 30,
			Kind = "Save",
			Label = "Ice Knife (burst)",
			SaveAbility = "Dex",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000048"),
			RollDefinitionId = spellIceKnife,
			Order = 40,
			Kind = "Damage",
			Label = "Ice Knife (burst)",
			Expression = "2d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "cold",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000049"),
			RollDefinitionId = spellInflictWounds,
			Order = 10,
			Kind = "Save",
			Label = "Inflict Wounds",
			SaveAbility = "Con",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004a"),
			RollDefinitionId = spellInflictWounds,
			Order = 20,
			Kind = "Damage",
			Label = "Inflict Wounds",
			Expression = "2d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "necrotic",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004b"),
			RollDefinitionId = spellRayofSickness,
			Order = 10,
			Kind = "Attack",
			Label = "Ray of Sickness",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004c"),
			RollDefinitionId = spellRayofSickness,
			Order = 20,
			Kind = "Damage",
			Label = "Ray of Sickness",
			Expression = "2d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "poison",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004d"),
			RollDefinitionId = spellThunderwave,
			Order = 10,
			Kind = "Save",
			Label = "Thunderwave",
			SaveAbility = "Con",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004e"),
			RollDefinitionId = spellThunderwave,
			Order = 20,
			Kind = "Damage",
			Label = "Thunderwave",
			Expression = "2d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "thunder",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000004f"),
			RollDefinitionId = spellWitchBolt,
			Order = 10,
			Kind = "Attack",
			Label = "Witch Bolt",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000050"),
			RollDefinitionId = spellWitchBolt,
			Order = 20,
			Kind = "Damage",
			Label = "Witch Bolt",
			Expression = "2d12",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "lightning",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d12",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000051"),
			RollDefinitionId = spellCloudofDaggers,
			Order = 10,
			Kind = "Damage",
			Label = "Cloud of Daggers",
			Expression = "4d4",
			DamageType = "slashing",
			ScalesWith = "SlotLevel",
			ScaleExpression = "2d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000052"),
			RollDefinitionId = spellCordonofArrows,
			Order = 10,
			Kind = "Damage",
			Label = "Cordon of Arrows",
			Expression = "2d4",
			DamageType = "piercing",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000053"),
			RollDefinitionId = spellDragonsBreath,
			Order = 10,
			Kind = "Save",
			Label = "Dragon's Breath",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000054"),
			RollDefinitionId = spellDragonsBreath,
			Order = 20,
			Kind = "Damage",
			Label = "Dragon's Breath",
			Expression = "3d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "chosen: acid/cold/fire/lightning/poison",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000055"),
			RollDefinitionId = spellFlameBlade,
			Order = 10,
			Kind = "Attack",
			Label = "Flame Blade",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000056"),
			RollDefinitionId = spellFlameBlade,
			Order = 20,
			Kind = "Damage",
			Label = "Flame Blade",
			Expression = "3d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
			UsesSpellcastingAbilityModifier = true,
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000057"),
			RollDefinitionId = spellFlamingSphere,
			Order = 10,
			Kind = "Save",
			Label = "Flaming Sphere",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000058"),
			RollDefinitionId = spellFlamingSphere,
			Order = 20,
			Kind = "Damage",
			Label = "Flaming Sphere",
			Expression = "2d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "fire",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000059"),
			RollDefinitionId = spellHeatMetal,
			Order = 10,
			Kind = "Damage",
			Label = "Heat Metal",
			Expression = "2d8",
			DamageType = "fire",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005a"),
			RollDefinitionId = spellMelfsAcidArrow,
			Order = 10,
			Kind = "Attack",
			Label = "Melf's Acid Arrow",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005b"),
			RollDefinitionId = spellMelfsAcidArrow,
			Order = 20,
			Kind = "Damage",
			Label = "Melf's Acid Arrow",
			Expression = "4d4",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "acid",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005c"),
			RollDefinitionId = spellMelfsAcidArrow,
			Order = 30,
			Kind = "Damage",
			Label = "Melf's Acid Arrow (lingering)",
			Expression = "2d4",
			AppliesWhen = "OnHit",
			DamageType = "acid",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005d"),
			RollDefinitionId = spellMindSpike,
			Order = 10,
			Kind = "Save",
			Label = "Mind Spike",
			SaveAbility = "Wis",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005e"),
			RollDefinitionId = spellMindSpike,
			Order = 20,
			Kind = "Damage",
			Label = "Mind Spike",
			Expression = "3d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "psychic",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000005f"),
			RollDefinitionId = spellMoonbeam,
			Order = 10,
			Kind = "Save",
			Label = "Moonbeam",
			SaveAbility = "Con",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000060"),
			RollDefinitionId = spellMoonbeam,
			Order = 20,
			Kind = "Damage",
			Label = "Moonbeam",
			Expression = "2d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "radiant",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000061"),
			RollDefinitionId = spellPhantasmalForce,
			Order = 10,
			Kind = "Save",
			Label = "Phantasmal Force",
			SaveAbility = "Int",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000062"),
			RollDefinitionId = spellPhantasmalForce,
			Order = 20,
			Kind = "Damage",
			Label = "Phantasmal Force",
			Expression = "2d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "psychic",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000063"),
			RollDefinitionId = spellPrayerofHealing,
			Order = 10,
			Kind = "Damage",
			Label = "Prayer of Healing",
			Expression = "2d8",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000064"),
			RollDefinitionId = spellScorchingRay,
			Order = 10,
			Kind = "Attack",
			Label = "Ray 1",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000065"),
			RollDefinitionId = spellScorchingRay,
			Order = 20,
			Kind = "Damage",
			Label = "Ray 1",
			Expression = "2d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000066"),
			RollDefinitionId = spellScorchingRay,
			Order = 30,
			Kind = "Attack",
			Label = "Ray 2",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000067"),
			RollDefinitionId = spellScorchingRay,
			Order = 40,
			Kind = "Damage",
			Label = "Ray 2",
			Expression = "2d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000068"),
			RollDefinitionId = spellScorchingRay,
			Order = 50,
			Kind = "Attack",
			Label = "Ray 3",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000069"),
			RollDefinitionId = spellScorchingRay,
			Order = 60,
			Kind = "Damage",
			Label = "Ray 3",
			Expression = "2d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "fire",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006a"),
			RollDefinitionId = spellShatter,
			Order = 10,
			Kind = "Save",
			Label = "Shatter",
			SaveAbility = "Con",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006b"),
			RollDefinitionId = spellShatter,
			Order = 20,
			Kind = "Damage",
			Label = "Shatter",
			Expression = "3d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "thunder",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006c"),
			RollDefinitionId = spellSpikeGrowth,
			Order = 10,
			Kind = "Damage",
			Label = "Spike Growth",
			Expression = "2d4",
			DamageType = "piercing",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006d"),
			RollDefinitionId = spellSpiritualWeapon,
			Order = 10,
			Kind = "Attack",
			Label = "Spiritual Weapon",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006e"),
			RollDefinitionId = spellSpiritualWeapon,
			Order = 20,
			Kind = "Damage",
			Label = "Spiritual Weapon",
			Expression = "1d8",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "force",
			UsesSpellcastingAbilityModifier = true,
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000006f"),
			RollDefinitionId = spellAuraofVitality,
			Order = 10,
			Kind = "Damage",
			Label = "Aura of Vitality",
			Expression = "2d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000070"),
			RollDefinitionId = spellCallLightning,
			Order = 10,
			Kind = "Save",
			Label = "Call Lightning",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000071"),
			RollDefinitionId = spellCallLightning,
			Order = 20,
			Kind = "Damage",
			Label = "Call Lightning",
			Expression = "3d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "lightning",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000072"),
			RollDefinitionId = spellConjureAnimals,
			Order = 10,
			Kind = "Save",
			Label = "Conjure Animals",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000073"),
			RollDefinitionId = spellConjureAnimals,
			Order = 20,
			Kind = "Damage",
			Label = "Conjure Animals",
			Expression = "3d10",
			AppliesWhen = "OnFailedSave",
			DamageType = "slashing",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d10",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000074"),
			RollDefinitionId = spellConjureBarrage,
			Order = 10,
			Kind = "Save",
			Label = "Conjure Barrage",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000075"),
			RollDefinitionId = spellConjureBarrage,
			Order = 20,
			Kind = "Damage",
			Label = "Conjure Barrage",
			Expression = "5d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "force",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000076"),
			RollDefinitionId = spellFireball,
			Order = 10,
			Kind = "Save",
			Label = "Fireball",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000077"),
			RollDefinitionId = spellFireball,
			Order = 20,
			Kind = "Damage",
			Label = "Fireball",
			Expression = "8d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "fire",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000078"),
			RollDefinitionId = spellGlyphofWarding,
			Order = 10,
			Kind = "Save",
			Label = "Explosive Rune",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000079"),
			RollDefinitionId = spellGlyphofWarding,
			Order = 20,
			Kind = "Damage",
			Label = "Explosive Rune",
			Expression = "5d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "chosen: acid/cold/fire/lightning/thunder",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007a"),
			RollDefinitionId = spellLightningBolt,
			Order = 10,
			Kind = "Save",
			Label = "Lightning Bolt",
			SaveAbility = "Dex",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007b"),
			RollDefinitionId = spellLightningBolt,
			Order = 20,
			Kind = "Damage",
			Label = "Lightning Bolt",
			Expression = "8d6",
			AppliesWhen = "OnFailedSave",
			DamageType = "lightning",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007c"),
			RollDefinitionId = spellMassHealingWord,
			Order = 10,
			Kind = "Damage",
			Label = "Mass Healing Word",
			Expression = "2d4",
			UsesSpellcastingAbilityModifier = true,
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d4",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007d"),
			RollDefinitionId = spellSpiritGuardians,
			Order = 10,
			Kind = "Save",
			Label = "Spirit Guardians",
			SaveAbility = "Wis",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007e"),
			RollDefinitionId = spellSpiritGuardians,
			Order = 20,
			Kind = "Damage",
			Label = "Spirit Guardians",
			Expression = "3d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "radiant or necrotic (your choice)",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d8",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-00000000007f"),
			RollDefinitionId = spellVampiricTouch,
			Order = 10,
			Kind = "Attack",
			Label = "Vampiric Touch",
			UsesSpellAttack = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000080"),
			RollDefinitionId = spellVampiricTouch,
			Order = 20,
			Kind = "Damage",
			Label = "Vampiric Touch",
			Expression = "3d6",
			AppliesWhen = "OnHit",
			CritRule = "DoubleDice",
			DamageType = "necrotic",
			ScalesWith = "SlotLevel",
			ScaleExpression = "1d6",
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000081"),
			RollDefinitionId = spellWindWall,
			Order = 10,
			Kind = "Save",
			Label = "Wind Wall",
			SaveAbility = "Str",
			HalfOnSave = true,
		},
		new()
		{
			Id = Guid.Parse("85000000-0000-0000-0000-000000000082"),
			RollDefinitionId = spellWindWall,
			Order = 20,
			Kind = "Damage",
			Label = "Wind Wall",
			Expression = "4d8",
			AppliesWhen = "OnFailedSave",
			DamageType = "bludgeoning",
		},
	];

	/// <summary>
	/// Inserts whichever seed definitions and parts the database lacks, judged only by Id, so
	/// repeat calls are harmless. For example, if every definition is stored but one part Id is
	/// absent, missingDefinitions is empty, missingParts holds that single part, and only that row
	/// is written. A second call then finds everything present and returns early. Stored rows whose
	/// contents differ from the arrays are left as they are.
	/// </summary>
	public static void EnsureAll(GameAccountantDbContext db)
	{
		// Stored definition Ids, kept in a HashSet so the membership tests below cost constant
		// time per seed entry rather than a scan of the list.
		var haveDefinitions = new HashSet<Guid>();
		// IgnoreQueryFilters makes rows hidden by any global query filter count as present, so a
		// filtered-out row with a seed Id is not inserted a second time under a key it already
		// holds. Select fetches only the Id column, and the query runs when foreach enumerates it.
		foreach (var id in db.RollDefinitions.IgnoreQueryFilters().Select(d => d.Id))
		{
			// HashSet.Add returns false and changes nothing on a repeated Id, so duplicates from
			// the query are harmless.
			haveDefinitions.Add(id);
		}

		// Same approach for parts, built as a separate set because definition and part Ids are
		// checked against different tables.
		var haveParts = new HashSet<Guid>();
		// IgnoreQueryFilters applies here for the same reason as for definitions.
		foreach (var id in db.RollParts.IgnoreQueryFilters().Select(p => p.Id))
		{
			// A duplicate part Id is ignored by the set, just as for definitions.
			haveParts.Add(id);
		}

		// A seed definition counts as present whenever its Id is stored, whatever its other
		// values. ToArray materialises the result once, so Length and the later AddRange see the
		// same entries instead of re-running the filter.
		var missingDefinitions = Definitions.Where(d => !haveDefinitions.Contains(d.Id)).ToArray();
		// Parts are checked independently of their definition, so a part whose definition is
		// already stored is still added if its own Id is absent.
		var missingParts = Parts.Where(p => !haveParts.Contains(p.Id)).ToArray();
		// With nothing missing, the method skips both AddRange calls and both SaveChanges round
		// trips.
		if (missingDefinitions.Length == 0 && missingParts.Length == 0)
		{
			// Leaves the context with no pending changes from this method.
			return;
		}

		// AddRange marks each missing definition as Added; an empty array adds nothing, and the
		// following SaveChanges then has nothing of its own to write.
		db.RollDefinitions.AddRange(missingDefinitions);
		// Definitions are saved on their own before any part is added. By the time parts are
		// written, every definition a seed part names in RollDefinitionId is stored, either from
		// an earlier run or from this call.
		db.SaveChanges();
		// Adds the missing parts only after their definitions have been committed by the previous
		// call.
		db.RollParts.AddRange(missingParts);
		// Each SaveChanges is its own unit unless the caller wraps both in a transaction. If this
		// call throws, the definitions saved above stay stored, and the next run finds them
		// present and retries only the parts.
		db.SaveChanges();
	}
}
