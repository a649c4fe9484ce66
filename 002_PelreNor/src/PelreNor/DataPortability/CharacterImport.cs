/*
 * Writes a parsed sheet into a character record. Apply either adds a new character or loads an
 * existing one, then runs five writers in a fixed order; they share the context and one list of
 * notes. Most writers look rows up by a natural key with query filters ignored, so rows that were
 * soft-deleted are found again, revived and overwritten, and importing twice updates rather than
 * duplicates. Nothing is saved until the single SaveChanges at the end, so lookups that must see
 * rows added earlier in the same run also search the change tracker's Local view.
 */
using PelreNor.Entities;
using PelreNor.Rolling;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.DataPortability;

/// <summary>
/// Writes a read sheet into a character: the numbers that decide every roll, the prose that travels
/// with the tokens, the weapons and the gear.
/// </summary>
public static class CharacterImport
{
	/// <param name="characterId">Null creates a new character; a value adds to an existing one.</param>
	/// <param name="name">Used for a new character, or renames an existing one to it.</param>
	public static ImportResult Apply(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Guid? characterId, string name)
	{
		// Each writer appends a human-readable line here, and the list comes back in the
		// ImportResult as the import report.
		var notes = new List<string>();

		// The existing character is found even if soft-deleted; First throws when no character has
		// that id.
		var character = characterId is null ? Create(db, name, notes) : db.Characters.IgnoreQueryFilters().First(c => c.Id == characterId);
		var creating = characterId is null;
		// Only an existing character is renamed, and only to a non-blank name that differs from
		// the stored one; a new character already took the name in Create.
		if (!creating && !string.IsNullOrWhiteSpace(name) && name != character.Name)
		{
			character.Name = name;
			notes.Add($"Renamed to {name}.");
		}

		// The character must exist and carry its Id before any writer runs, because every
		// dependent row is keyed by character.Id.
		WriteStatBlock(db, sheet, character, notes);
		WriteProfile(db, sheet, character);
		WriteWeapons(db, sheet, character, notes);
		WriteInventory(db, sheet, character, notes);
		WriteCoins(db, sheet, character, notes);

		// None of the writers touch damage, conditions or counter values, so this note is always
		// accurate.
		notes.Add("Damage taken, conditions and counter tallies were left as they were.");
		// One save commits the whole import together; until here every added row is pending only
		// in the change tracker.
		db.SaveChanges();
		return new ImportResult(character.Id, creating, notes);
	}

	/// <summary>
	/// The new character joins the context's current campaign, and its Id is generated here so
	/// dependent rows can point at it before saving.
	/// </summary>
	private static Character Create(GameAccountantDbContext db, string name, List<string> notes)
	{
		var character = new Character
		{
			Id = Guid.CreateVersion7(),
			CampaignId = db.CurrentCampaignId,
			Name = name,
			IsActive = true,
			CharacterTypeId = 1
		};
		db.Characters.Add(character);
		notes.Add($"Created {name}.");
		return character;
	}

	// ---------------------------------------------------------------------- stat block

	private static readonly (string Stat, string AbilityName, string AbilityCode)[] Abilities =
	[
		("STR", "Strength", "Str"), ("DEX", "Dexterity", "Dex"), ("CON", "Constitution", "Con"),
		("INT", "Intelligence", "Int"), ("WIS", "Wisdom", "Wis"), ("CHA", "Charisma", "Cha")
	];

	/// <summary>
	/// Maps the sheet's field stems to the campaign skill names passed to SkillFor.
	/// </summary>
	private static readonly (string SheetName, string SkillName)[] Skills =
	[
		("Acrobatics", "Acrobatics"), ("Animal", "Animal Handling"), ("Arcana", "Arcana"),
		("Athletics", "Athletics"), ("Deception", "Deception"), ("History", "History"),
		("Insight", "Insight"), ("Intimidation", "Intimidation"), ("Investigation", "Investigation"),
		("Medicine", "Medicine"), ("Nature", "Nature"), ("Perception", "Perception"),
		("Performance", "Performance"), ("Persuasion", "Persuasion"), ("Religion", "Religion"),
		("SleightofHand", "Sleight of Hand"), ("Stealth", "Stealth"), ("Survival", "Survival")
	];

	/// <summary>
	/// Any inventory name containing one of these words, ignoring case, gets a counter; for example
	/// "Potion of Healing" matches "Potion".
	/// </summary>
	private static readonly string[] Consumables =
	[
		"Potion", "Scroll", "Elixir", "Oil", "Torch", "Rations", "Arrow", "Bolt", "Bullet", "Dart",
		"Healer's Kit", "Caltrops", "Antitoxin", "Holy Water"
	];

	private static void WriteStatBlock(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Character character, List<string> notes)
	{
		character.Class = sheet.Class;
		character.Level = sheet.Level;
		character.ArmorClass = sheet.ArmorClass;
		character.MaxHitPoints = sheet.MaxHitPoints;
		character.InitiativeBonus = sheet.Initiative;
		character.Speed = sheet.Number("Speed", 0);
		// A sheet without a usable hit die keeps whatever die is stored.
		if (sheet.HitDieSides > 0)
			character.HitDieSides = sheet.HitDieSides;

		// The attributes exist per campaign: make sure this campaign's characters have them.
		CharacterStatsKit.EnsureCampaignAttributes(db, character.CampaignId);

		foreach (var (statSheetName, abilityName, abilityCode) in Abilities)
		{
			var score = CharacterStatsKit.Score(db, character, abilityCode);
			// An ability with no score row is skipped without a note.
			if (score is null) continue;
			score.Value = sheet.Score(statSheetName);
			score.IsSaveProficient = sheet.IsSaveProficient(statSheetName, abilityName);
		}

		// Reaching for each campaign skill provides the ones the character has never had.
		foreach (var (sheetName, skillName) in Skills)
		{
			var skill = CharacterStatsKit.SkillFor(db, character.Id, skillName);
			skill.IsProficient = sheet.IsSkillProficient(sheetName);
			skill.HasExpertise = sheet.IsSkillExpert(sheetName);
		}

		// The sheet states the proficiency bonus it used. When it agrees with what the level gives,
		// store nothing and let the arithmetic do its job; when it does not, keep the override.
		var fromLevel = 2 + (Math.Max(character.Level, 1) - 1) / 4;
		// Zero is what marks "no override". Worked example: at level 5 the formula gives 2 + 4 / 4
		// = 3, so a stated +3 stores 0 and a stated +4 stores 4. Level 0 is treated as level 1 and
		// gives 2.
		character.ProficiencyBonusOverride = sheet.ProficiencyBonus == fromLevel ? 0 : sheet.ProficiencyBonus;
		if (character.ProficiencyBonusOverride != 0)
			notes.Add($"Proficiency bonus stated as {sheet.ProficiencyBonus:+#;-#;+0}, " +
				$"which level {character.Level} does not give; kept as an override.");

		// The summary note reads the six scores straight from the sheet in STR/DEX/CON/INT/WIS/CHA
		// order, e.g. "15/14/13/12/10/8".
		notes.Add($"{character.Class} {character.Level}, AC {character.ArmorClass}, " +
			$"{character.MaxHitPoints} hit points, scores " +
			$"{string.Join('/', Abilities.Select(a => sheet.Score(a.Stat)))}.");
		// Only proficient saves are listed, by their short codes; the note is omitted when there
		// are none.
		var saves = string.Join(", ", Abilities.Where(a => sheet.IsSaveProficient(a.Stat, a.AbilityName))
			.Select(a => a.AbilityCode));
		if (saves.Length > 0)
			notes.Add($"Saving throws: {saves}.");
	}

	private static void WriteProfile(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Character character)
	{
		// A soft-deleted profile is reused and revived below, so a character never gets a second
		// profile row.
		var profile = db.CharacterProfiles.IgnoreQueryFilters().FirstOrDefault(p => p.CharacterId == character.Id);
		if (profile is null)
		{
			profile = new CharacterProfile { Id = Guid.CreateVersion7(), CharacterId = character.Id };
			db.CharacterProfiles.Add(profile);
		}

		// Every prose field is then overwritten from the sheet, so text edited since the last
		// import is replaced.
		profile.DeletedUtc = null;
		profile.Race = sheet.Text("RACE");
		profile.Background = sheet.Text("BACKGROUND");
		profile.Alignment = sheet.Text("ALIGNMENT");
		profile.Faith = sheet.Text("FAITH");
		profile.PlayerName = sheet.Text("PLAYER NAME");
		profile.Gender = sheet.Text("GENDER");
		profile.Age = sheet.Text("AGE");
		profile.Size = sheet.Text("SIZE");
		profile.Height = sheet.Text("HEIGHT");
		profile.Weight = sheet.Text("WEIGHT");
		profile.Eyes = sheet.Text("EYES");
		profile.Hair = sheet.Text("HAIR");
		profile.Skin = sheet.Text("SKIN");
		profile.PersonalityTraits = sheet.Text("PersonalityTraits");
		profile.Ideals = sheet.Text("Ideals");
		profile.Bonds = sheet.Text("Bonds");
		profile.Flaws = sheet.Text("Flaws");
		profile.Backstory = sheet.Text("Backstory");
		profile.Allies = sheet.Text("AlliesOrganizations");
		profile.Proficiencies = sheet.Text("ProficienciesLang");
	}

	// ---------------------------------------------------------------------- attacks and gear

	private static void WriteWeapons(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Character character, List<string> notes)
	{
		var written = 0;
		// Weapons whose names differ only in case collapse to the first one listed.
		foreach (var weapon in sheet.Weapons().GroupBy(w => w.Name, StringComparer.OrdinalIgnoreCase)
			.Select(g => g.First()))
		{
			// Local is searched first because definitions added earlier in this import are not in
			// the database until SaveChanges.
			var definition = db.RollDefinitions.Local.FirstOrDefault(d => d.CharacterId == character.Id && d.Label == weapon.Name)
				?? db.RollDefinitions.IgnoreQueryFilters()
					.FirstOrDefault(d => d.CharacterId == character.Id && d.Label == weapon.Name);

			if (definition is null)
			{
				definition = new RollDefinition
				{
					Id = Guid.CreateVersion7(),
					CharacterId = character.Id,
					Label = weapon.Name,
					Group = "MainWeapon"
				};
				db.RollDefinitions.Add(definition);
			}

			// A definition that was deleted earlier comes back, keeping its Id and its existing
			// parts.
			definition.DeletedUtc = null;
			definition.Description = weapon.Notes;

			// The sheet's absolute figures are whatever the fields came to, so they are
			// stored as flat bonuses rather than as the dice expressions they were rolled from.
			UpdatePart(db, definition, "Attack", weapon.Name, 10, part =>
			{
				part.FlatBonus = weapon.AttackBonus;
				part.AppliesWhen = "Always";
			});
			UpdatePart(db, definition, "Damage", "Base", 20, part =>
			{
				part.Expression = weapon.Dice;
				part.FlatBonus = weapon.DamageBonus;
				// An empty damage type is stored as null; otherwise it is lowercased, so
				// "Slashing" becomes "slashing".
				part.DamageType = weapon.DamageType.Length == 0 ? null : weapon.DamageType.ToLowerInvariant();
				part.AppliesWhen = "OnHit";
				// With no dice there is nothing to double, so a flat-damage weapon gets no crit
				// rule.
				part.CritRule = weapon.Dice.Length == 0 ? "None" : "DoubleDice";
			});

			// Called after the parts are written so the action points at the definition's Id,
			// whether the definition is new or reused.
			PutOnSheet(db, character, definition);
			written++;
		}

		if (written > 0)
			notes.Add($"{written} weapon{(written == 1 ? string.Empty : "s")} written as rolls: " +
				string.Join(", ", sheet.Weapons().Select(w => w.Name).Distinct(StringComparer.OrdinalIgnoreCase)) + ".");
	}

	/// <summary>
	/// Gives the roll a line on the character's sheet, where the play panel lists it.
	/// </summary>
	private static void PutOnSheet(GameAccountantDbContext db, Character character,
		RollDefinition definition)
	{
		// The sheet line is matched by label, just as the definition is, so re-importing relinks
		// the same action.
		var existing = db.CharacterActions.Local.FirstOrDefault(a => a.CharacterId == character.Id && a.Label == definition.Label)
			?? db.CharacterActions.IgnoreQueryFilters()
				.FirstOrDefault(a => a.CharacterId == character.Id && a.Label == definition.Label);
		if (existing is null)
		{
			// The next slot is one past the highest slot in this group, across saved rows and rows
			// pending in this import; an empty group starts at 0, and slots 0 and 1 give 2.
			var nextSlot = db.CharacterActions.Where(a => a.CharacterId == character.Id && a.Group == definition.Group)
				.Select(a => a.ActionSlot).ToList()
				.Concat(db.CharacterActions.Local.Where(a => a.CharacterId == character.Id && a.Group == definition.Group)
					.Select(a => a.ActionSlot))
				.DefaultIfEmpty(-1).Max() + 1;
			existing = new CharacterAction
			{
				Id = Guid.CreateVersion7(),
				CharacterId = character.Id,
				Label = definition.Label,
				ActionSlot = nextSlot
			};
			db.CharacterActions.Add(existing);
		}

		// These fields are set on both new and reused actions, so a revived action moves to the
		// definition's group and kind.
		existing.DeletedUtc = null;
		existing.IsOnSheet = true;
		existing.Group = definition.Group;
		existing.Kind = "RollPlan";
		existing.RollDefinitionId = definition.Id;
	}

	/// <summary>
	/// Finds the row for a roll part by what identifies it and writes the rest of it fresh;
	/// importing a sheet twice must not leave two attack parts behind.
	/// </summary>
	private static void UpdatePart(GameAccountantDbContext db, RollDefinition definition,
		string kind, string label, int order, Action<RollPart> fill)
	{
		// Parts are keyed by definition, kind and label; only the defaults set on creation stay as
		// they are on rows that already exist.
		var part = db.RollParts.IgnoreQueryFilters().FirstOrDefault(
			p => p.RollDefinitionId == definition.Id && p.Kind == kind && p.Label == label);
		if (part is null)
		{
			part = new RollPart
			{
				Id = Guid.CreateVersion7(),
				RollDefinitionId = definition.Id,
				Kind = kind,
				Label = label,
				Order = order,
				Repeat = 1,
				RepeatMode = "Combined",
				CritRule = "None",
				SaveMode = "Impose",
				AppliesWhen = "Always"
			};
			db.RollParts.Add(part);
		}

		part.DeletedUtc = null;
		fill(part);
	}

	private static void WriteInventory(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Character character, List<string> notes)
	{
		// Names gathered here feed the two report notes at the end.
		var added = new List<string>();
		var counted = new List<string>();

		// The pack is merged by name, with the counts summed.
		foreach (var item in sheet.Equipment().GroupBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
			.Select(g => new { g.Key, Quantity = g.Sum(i => i.Quantity) }))
		{
			// The group key is trimmed before use, and a blank name is skipped.
			var name = item.Key.Trim();
			if (name.Length == 0) continue;

			// A live item that already exists keeps its current count; only new or restored items
			// take the sheet's summed quantity.
			var existing = db.ActorInventories.IgnoreQueryFilters()
				.FirstOrDefault(i => i.ActorId == character.Id && i.Name == name);
			if (existing is null)
			{
				existing = new ActorInventory
				{
					Id = Guid.CreateVersion7(),
					ActorId = character.Id,
					Name = name,
					Count = item.Quantity
				};

				// Catalogue details are copied only when the item is first created, and only from
				// a catalogue entry that is not deleted; the explicit DeletedUtc test matters
				// because query filters are off.
				var catalogue = db.AvailableItems.IgnoreQueryFilters()
					.FirstOrDefault(a => a.DeletedUtc == null && a.Name == name);
				if (catalogue is not null)
				{
					existing.Description = catalogue.Description;
					existing.Weight = catalogue.Weight;
					existing.CostCopper = catalogue.CostCopper;
					existing.MagicItemId = catalogue.MagicItemId;
				}

				db.ActorInventories.Add(existing);
				added.Add(name);
			}
			else if (existing.DeletedUtc is not null)
			{
				// An item dropped from the pack earlier comes back with the sheet's count.
				(existing.DeletedUtc, existing.Count) = (null, item.Quantity);
				added.Add(name);
			}

			// Skipping items that already have a counter means re-importing does not track them a
			// second time.
			if (existing.CounterId == null && Consumables.Any(c => name.Contains(c, StringComparison.OrdinalIgnoreCase)))
			{
				InventoryCounters.Track(db, existing);
				counted.Add(name);
			}
		}

		if (added.Count > 0)
			notes.Add($"{added.Count} item{(added.Count == 1 ? string.Empty : "s")} added to the pack: " +
				string.Join(", ", added) + ".");
		if (counted.Count > 0)
			notes.Add("Counters keep the tally for: " + string.Join(", ", counted) + ".");
	}

	/// <summary>
	/// Writes the sheet's purse into the character's holdings, setting the stash to what the sheet
	/// says and logging the difference.
	/// </summary>
	private static void WriteCoins(GameAccountantDbContext db, Srd52CharacterSheet sheet,
		Character character, List<string> notes)
	{
		var changed = new List<string>();

		foreach (var (label, quantity) in sheet.Coins())
		{
			// A coin label unknown to the campaign's coinages is skipped without a note.
			var coin = db.Coinages.FirstOrDefault(c => c.Label == label);
			if (coin is null)
				continue;

			var holding = db.ActorCoinages.IgnoreQueryFilters()
				.FirstOrDefault(ac => ac.ActorId == character.Id && ac.CoinageId == coin.Id);
			// A soft-deleted holding counts as zero, so the logged change is measured from
			// nothing.
			var before = holding is { DeletedUtc: null } ? holding.Quantity : 0;
			// An unchanged amount writes nothing and logs nothing, and neither does a sheet amount
			// of zero for a coin never held.
			if (quantity == before)
				continue;

			// The existing holding is reused even if deleted; only a coin never held goes through
			// BankLedger.HoldingFor.
			var held = holding ?? BankLedger.HoldingFor(db, character.Id, coin.Id);
			held.DeletedUtc = null;
			held.Quantity = quantity;
			// The audit records the change and the new total; moving from 15 to 40 logs +25 with
			// 40 as the total.
			BankLedger.Audit(db, character.Id, coin.Id, quantity - before, quantity, isAuto: false, character.Id);
			changed.Add($"{quantity} {coin.Abbreviation}");
		}

		if (changed.Count > 0)
			notes.Add("The purse holds " + string.Join(", ", changed) + ".");
	}
}
