using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>Seats absent score rows at 10 and absent skill rows empty, and starts every campaign with the conventional six
/// abilities — Str, Dex, Con, Int, Wis and Cha. Names are the ability scores' conventional three-letter abbreviations; the
/// long name is the full word.</summary>
public static class CharacterStatsKit
{
    /// <summary>The value a freshly created score row starts at.</summary>
    private const int DefaultScore = 10;

    /// <summary>The starting abilities, in the order they are defined. Name is the conventional three-letter abbreviation;
    /// the long name is the full word. This is only ever what a new campaign begins with.</summary>
    private static readonly (string Name, string LongName)[] StartingAttributes =
    {
        ("Str", "Strength"), ("Dex", "Dexterity"), ("Con", "Constitution"),
        ("Int", "Intelligence"), ("Wis", "Wisdom"), ("Cha", "Charisma"),
    };

    /// <summary>Gives every live character's campaign its starting abilities, and every live character its score and skill
    /// rows.</summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // Query filters are bypassed and deletion is checked here, so only DeletedUtc decides
        // which characters count.
        var characters = db.Characters.IgnoreQueryFilters()
            .Where(c => c.DeletedUtc == null).ToList();
        // With no characters nothing is seeded and nothing is saved.
        if (characters.Count == 0) return;

        // Distinct seeds each campaign once however many characters it has.
        foreach (var campaignId in characters.Select(c => c.CampaignId).Distinct())
            EnsureCampaignAttributes(db, campaignId);

        // Attributes before skills, per character.
        foreach (var character in characters)
        {
            EnsureAttributes(db, character);
            EnsureSkills(db, character);
        }
        // A single SaveChanges covers all campaigns, scores and skills. If it fails, none of them
        // are written.
        db.SaveChanges();
    }

    /// <summary>Gives a campaign its conventional abilities while it has none — never otherwise, so a campaign that deleted
    /// one does not acquire it back.</summary>
    public static void EnsureCampaignAttributes(GameAccountantDbContext db, System.Guid campaignId)
    {
        // Tracked rows count as well as stored ones, so that a campaign edited earlier in this same unit of work is not
        // mistaken for an empty one and given a second set.
        bool exists = db.CampaignAttributes.IgnoreQueryFilters().Any(a => a.CampaignId == campaignId)
            || db.CampaignAttributes.Local.Any(a => a.CampaignId == campaignId);
        // Deleted rows count too, because the stored query ignores filters without checking
        // DeletedUtc. A campaign whose abilities are all deleted is therefore never reseeded.
        if (exists) return;

        // DisplayOrder follows the table: Str is 0 and Cha is 5.
        for (int i = 0; i < StartingAttributes.Length; i++)
            db.CampaignAttributes.Add(new CampaignAttribute
            {
                Id = System.Guid.CreateVersion7(),
                CampaignId = campaignId,
                Name = StartingAttributes[i].Name,
                LongName = StartingAttributes[i].LongName,
                DisplayOrder = i,
            });
    }

    /// <summary>The character's campaign attribute with this short name that is not deleted — tracked first, then stored —
    /// or null.</summary>
    public static CampaignAttribute Attribute(GameAccountantDbContext db, Character character, string key)
        => db.CampaignAttributes.Local.FirstOrDefault(a => a.CampaignId == character.CampaignId && a.Name == key && !a.DeletedUtc.HasValue)
            ?? db.CampaignAttributes.IgnoreQueryFilters().FirstOrDefault(a =>
                a.CampaignId == character.CampaignId && a.Name == key && a.DeletedUtc == null);

    private static void EnsureAttributes(GameAccountantDbContext db, Character character)
    {
        var attributes = new System.Collections.Generic.List<CampaignAttribute>();
        attributes.AddRange(db.CampaignAttributes.IgnoreQueryFilters()
            .Where(a => a.CampaignId == character.CampaignId && a.DeletedUtc == null));
        // Tracked rows are included so that abilities just seeded and not yet saved still get
        // score rows in the same pass.
        attributes.AddRange(db.CampaignAttributes.Local
            .Where(a => a.CampaignId == character.CampaignId && !a.DeletedUtc.HasValue));
        // A tracked row can also come back from the stored query, so DistinctBy keeps it to one
        // Score call.
        foreach (var attribute in attributes.DistinctBy(a => a.Id))
            Score(db, character.Id, attribute.Id);
    }

    private static void EnsureSkills(GameAccountantDbContext db, Character character)
    {
        foreach (var name in Skill.All)
            SkillFor(db, character.Id, name);
    }

    /// <summary>The score row for this ability — existing, stored or tracked-but-unsaved, or minted at ten. Restores a
    /// deleted row rather than leaving two claiming the same name.</summary>
    public static CharacterAttribute Score(GameAccountantDbContext db, System.Guid characterId, System.Guid attributeId)
    {
        // Tracked rows are checked first so that a row added earlier in this unit of work is
        // reused, not duplicated. The stored lookup ignores filters so a deleted row is found.
        var existing = db.CharacterAttributes.Local.FirstOrDefault(a => a.CharacterId == characterId && a.AttributeId == attributeId)
            ?? db.CharacterAttributes.IgnoreQueryFilters().FirstOrDefault(a => a.CharacterId == characterId && a.AttributeId == attributeId);

        // Finding a row undeletes it and keeps its Value. EnsureAll therefore revives deleted
        // score rows for every live ability.
        if (existing is not null) { existing.DeletedUtc = null; return existing; }
        var created = new CharacterAttribute { Id = System.Guid.CreateVersion7(), CharacterId = characterId,
            AttributeId = attributeId, Value = DefaultScore };
        db.CharacterAttributes.Add(created);
        return created;
    }

    /// <summary>Convenience for pages that read a score by name. Returns null — never an invented row — when the campaign
    /// has no ability of that short name.</summary>
    public static CharacterAttribute Score(GameAccountantDbContext db, Character character, string key)
    {
        var attribute = Attribute(db, character, key);
        // Score is only called for an ability that exists, so a bad key creates nothing.
        return attribute is null ? null : Score(db, character.Id, attribute.Id);
    }

    /// <summary>The proficiency row for this skill — existing, stored or tracked, or minted at nothing. Restores a deleted
    /// row rather than leaving two claiming the same name.</summary>
    public static CharacterSkill SkillFor(GameAccountantDbContext db, System.Guid characterId, string skill)
    {
        // The same lookup order as Score, matched on the exact skill name.
        var existing = db.CharacterSkills.Local.FirstOrDefault(s => s.CharacterId == characterId && s.Name == skill)
            ?? db.CharacterSkills.IgnoreQueryFilters().FirstOrDefault(s => s.CharacterId == characterId && s.Name == skill);

        // A deleted proficiency row is undeleted with its old contents.
        if (existing is not null) { existing.DeletedUtc = null; return existing; }
        var created = new CharacterSkill { Id = System.Guid.CreateVersion7(), CharacterId = characterId, Name = skill };
        db.CharacterSkills.Add(created);
        return created;
    }
}
