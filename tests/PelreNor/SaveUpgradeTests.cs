using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PelreNor;

namespace Tests;

/// <summary>The first open of a save folder that holds only an older save upgrades it into v14.</summary>
public class SaveUpgradeTests
{
    /// <summary>
    /// The ids the old save script below gives the Thursday campaign and Mira.
    /// </summary>
    private const string Thursday = "C0000000-0000-0000-0000-0000000000A1";
    private const string Mira = "40000000-0000-0000-0000-0000000000A1";

    // An older save (v13 and before) has no Attributes, CharacterAttributes or CharacterSkills
    // tables: a character's six scores sit in "Strength".."Charisma" columns of its Characters
    // row (0 meaning never entered), and its save proficiencies, skill proficiencies and skill
    // expertise are comma-joined text ("Str, Con", "Athletics,Perception"). Its name and
    // campaign sit in the Actors row of the same id. Mira knows a spell of the player's own, and
    // her counter had its tab chosen beside the older category. Every other table is left out:
    // the fresh schema keeps its own seed rows for tables the old file does not have.
    private const string OldSave = """
        CREATE TABLE "Campaigns" ("Id" TEXT NOT NULL PRIMARY KEY, "Name" TEXT NOT NULL);
        CREATE TABLE "Actors" ("Id" TEXT NOT NULL PRIMARY KEY, "CampaignId" TEXT NOT NULL,
            "Name" TEXT NOT NULL);
        CREATE TABLE "Characters" ("Id" TEXT NOT NULL PRIMARY KEY, "Class" TEXT NOT NULL,
            "Level" INTEGER NOT NULL,
            "Strength" INTEGER NOT NULL, "Dexterity" INTEGER NOT NULL,
            "Constitution" INTEGER NOT NULL, "Intelligence" INTEGER NOT NULL,
            "Wisdom" INTEGER NOT NULL, "Charisma" INTEGER NOT NULL,
            "SaveProficiencies" TEXT NULL, "SkillProficiencies" TEXT NULL,
            "SkillExpertise" TEXT NULL);
        CREATE TABLE "Spells" ("Id" TEXT NOT NULL PRIMARY KEY, "Name" TEXT NOT NULL, "Level" INTEGER NOT NULL);
        CREATE TABLE "KnownSpells" ("Id" TEXT NOT NULL PRIMARY KEY, "CharacterId" TEXT NOT NULL,
            "SpellId" TEXT NOT NULL, "IsPrepared" INTEGER NOT NULL, "ActionSlot" INTEGER NOT NULL);
        CREATE TABLE "Counters" ("Id" TEXT NOT NULL PRIMARY KEY, "CharacterId" TEXT NOT NULL,
            "Label" TEXT NOT NULL, "Count" INTEGER NOT NULL, "Category" TEXT NOT NULL, "DisplayTab" TEXT NOT NULL);
        INSERT INTO "Campaigns" VALUES ('C0000000-0000-0000-0000-0000000000A1', 'Thursday');
        INSERT INTO "Actors" VALUES ('40000000-0000-0000-0000-0000000000A1',
            'C0000000-0000-0000-0000-0000000000A1', 'Mira');
        INSERT INTO "Characters" VALUES ('40000000-0000-0000-0000-0000000000A1', 'Rogue', 5,
            8, 17, 13, 15, 12, 0,
            'Dex, Int', 'Acrobatics,Sleight of Hand, Stealth, Perception', 'Stealth');
        INSERT INTO "Spells" VALUES ('9A000000-0000-0000-0000-0000000000A1', 'Mira''s Misdirection', 2);
        INSERT INTO "KnownSpells" VALUES ('9B000000-0000-0000-0000-0000000000A1',
            '40000000-0000-0000-0000-0000000000A1', '9A000000-0000-0000-0000-0000000000A1', 1, 0);
        INSERT INTO "Counters" VALUES ('70000000-0000-0000-0000-0000000000A1',
            '40000000-0000-0000-0000-0000000000A1', 'Lucky', 3, 'Combat', 'AtEase');
        """;

    [Fact]
    public void A_v13_save_is_upgraded_on_first_open_with_its_stat_columns_pivoted_into_rows()
    {
        using var save = new TempSave();
        Directory.CreateDirectory(save.SaveFolder);
        // A v13 file alone in the save folder, with no current save beside it, is what sets off
        // the upgrade on open.
        var oldPath = Path.Combine(save.SaveFolder, "gameaccountant_v13.db");
        // Pooling=False lets disposal really close the file, so nothing still holds it when the
        // save is opened below.
        using (var old = new SqliteConnection($"Data Source={oldPath};Pooling=False"))
        {
            old.Open();
            using var command = old.CreateCommand();
            command.CommandText = OldSave;
            // Microsoft.Data.Sqlite runs every statement of the script in this one call.
            command.ExecuteNonQuery();
        }

        using var db = save.Open();

        Assert.True(File.Exists(Path.Combine(save.SaveFolder, GameAccountantDbContext.SaveFileName)));
        // No working ".upgrading" file is left behind once the open has finished.
        Assert.False(File.Exists(Path.Combine(save.SaveFolder, GameAccountantDbContext.SaveFileName + ".upgrading")));
        // The upgrade copies out of the old file and leaves it where it was.
        Assert.True(File.Exists(oldPath));

        var mira = Guid.Parse(Mira);
        var thursday = Guid.Parse(Thursday);
        // Read past the context's query filters, so Mira is found whatever those filters hide.
        var character = db.Characters.IgnoreQueryFilters().Single(c => c.Id == mira);
        Assert.Equal(("Mira", thursday, "Rogue", 5),
            (character.Name, character.CampaignId, character.Class, character.Level));
        Assert.Contains(db.Campaigns, c => c.Id == thursday && c.Name == "Thursday");

        // Scores and save proficiencies: one row per ability, each against an attribute of the
        // character's own campaign. The Charisma never entered (0) comes out as 10.
        var scores = (
            from score in db.CharacterAttributes
            join attribute in db.CampaignAttributes.IgnoreQueryFilters()
                on score.AttributeId equals attribute.Id
            where score.CharacterId == mira
            select new { attribute.Name, attribute.CampaignId, score.Value, score.IsSaveProficient })
            .ToList();
        // Counted without the join, so a score row whose attribute cannot be found still counts.
        // Together with the six names below, this means every row joined.
        Assert.Equal(6, db.CharacterAttributes.Count(a => a.CharacterId == mira));
        Assert.All(scores, s => Assert.Equal(thursday, s.CampaignId));
        // Sorted as text: Cha, Con, Dex, Int, Str, Wis. "Dex, Int" has a space after its comma,
        // and both abilities still come out save-proficient.
        Assert.Equal(
            new[]
            {
                "Cha=10", "Con=13", "Dex=17 save", "Int=15 save", "Str=8", "Wis=12",
            },
            scores.Select(s => $"{s.Name}={s.Value}{(s.IsSaveProficient ? " save" : "")}").Order());

        // Skills: a row for every SRD skill, flagged from the comma-joined text with either
        // separator; expertise only where the old save said so.
        var skills = db.CharacterSkills.Where(s => s.CharacterId == mira).ToList();
        // The skill text mixes "," and ", " separators, and all four names are still found. The
        // other fourteen skills get rows with no flags.
        Assert.Equal(18, skills.Count);
        Assert.Equal(
            new[] { "Acrobatics", "Perception", "Sleight of Hand", "Stealth" },
            skills.Where(s => s.IsProficient).Select(s => s.Name).Order());
        Assert.Equal(new[] { "Stealth" }, skills.Where(s => s.HasExpertise).Select(s => s.Name));

        // The player's own spell comes along, and the spell she knows is still that one.
        var known = Assert.Single(db.KnownSpells, k => k.CharacterId == mira);
        // The doubled quote in the SQL literal comes back as a single apostrophe in the name.
        Assert.Equal("Mira's Misdirection", db.Spells.IgnoreQueryFilters().Single(s => s.Id == known.SpellId).Name);
        // A tab already chosen stays; the category only stands in where there was none.
        Assert.Equal("AtEase", db.Counters.Single(k => k.CharacterId == mira && k.Label == "Lucky").DisplayTab);
    }
}
