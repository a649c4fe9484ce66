using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokens;

namespace PelreNor.DataPortability;

/// <summary>
/// Reads the field values out of the fillable SRD 5.2.1 Character Sheet PDF
/// ("5.2.1 SRD CC v5.2 Character Sheet (fillable).pdf").
///
/// The sheet is an AcroForm, so every mechanically useful number - saving throw
/// modifiers, skill modifiers, armour class, hit points, coin - is already a name/value
/// pair. Reading them is the reliable way to bring an existing character in.
/// </summary>
public sealed class Srd52CharacterSheet
{
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);
    /// <summary>
    /// Every group is optional: "1d12 +1 Slashing" splits into "1d12", "+1" and "Slashing", and
    /// whitespace alone matches with all groups empty. A bonus needs its sign.
    /// </summary>
    private static readonly Regex DamageParts = new(
        @"^\s*(?<dice>\d*d\d+)?\s*(?<bonus>[+-]\s*\d+)?\s*(?<type>[A-Za-z ]+)?\s*$",
        RegexOptions.Compiled);
    /// <summary>
    /// Only a bare number and a type, e.g. "4 Piercing".
    /// </summary>
    private static readonly Regex FlatDamage = new(
        @"^\s*(?<flat>\d+)\s+(?<type>[A-Za-z ]+)\s*$",
        RegexOptions.Compiled);

    private readonly Dictionary<string, string> _fields;

    private Srd52CharacterSheet(Dictionary<string, string> fields, string path)
    {
        _fields = fields;
        SourcePath = path;
    }

    public string SourcePath { get; }

    /// <summary>Every field's visible value, keyed by its (whitespace-folded) name.</summary>
    public IReadOnlyDictionary<string, string> Fields => _fields;

    /// <summary>
    /// Reads the form fields out of the sheet at <paramref name="path"/>.
    /// Fails, rather than lying, on a file that is not an AcroForm PDF at all.
    /// </summary>
    public static bool TryRead(string path, out Srd52CharacterSheet? sheet, out string error)
    {
        sheet = null;
        try
        {
            // Names are matched ignoring case, so "cp" and "CP" are the same field.
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using var document = PdfDocument.Open(path);
            for (var number = 1; number <= document.NumberOfPages; number++)
            {
                foreach (var annotation in document.GetPage(number).GetAnnotations())
                {
                    // Only fields have a /T (name) entry; plain links and text do not.
                    if (!annotation.AnnotationDictionary.TryGet(
                        NameToken.Create("T"), out StringToken? nameToken)
                        || nameToken is null)
                    {
                        continue;
                    }

                    var value = annotation.AnnotationDictionary.TryGet(
                        NameToken.Create("V"), out StringToken? valueToken)
                        && valueToken is not null
                        ? valueToken.Data.Trim()
                        : string.Empty;
                    // "--" counts as blank, so it never reaches Has or Number as a filled value.
                    if (value.Length == 0 || value == "--")
                    {
                        continue;
                    }

                    var name = Fold(nameToken.Data);

                    // The sheet's pages carry the same controls repeated (the spell-slot
                    // boxes appear on several pages); the first filled value wins, so a
                    // follow-up page being blank can never blank a reading already made.
                    fields.TryAdd(name, value);
                }
            }

            // Both a PDF with no form and a form left entirely blank end up here.
            if (fields.Count == 0)
            {
                error = "No filled form fields were found. This does not look like a PDF Character Sheet.";
                return false;
            }

            sheet = new Srd52CharacterSheet(fields, path);
            error = string.Empty;
            return true;
        }
        catch (Exception exception) when (exception is not OutOfMemoryException and not StackOverflowException)
        {
            error = "The file could not be read as a PDF: " + exception.Message;
            return false;
        }
    }

    /// <summary>
    /// Field names are printed with wrapping spaces (notably "ST  Wis" and
    /// "CHamod  Mod"), so lookups are done on the folded form.
    /// </summary>
    private static string Fold(string name) => Whitespace.Replace(name.Trim(), " ");

    /// <summary>The raw text of a field, empty when absent.</summary>
    public string Text(string field) => _fields.GetValueOrDefault(Fold(field), string.Empty);

    public bool Has(string field) => _fields.ContainsKey(Fold(field));

    /// <summary>
    /// A numeric field, reading the leading integer of its value ("4d20"-style values
    /// are text, not numbers). A leading '-' is honoured.
    /// </summary>
    public int Number(string field, int fallback = 0)
    {
        // Takes the first integer anywhere in the text: "+3" gives 3, "- 2" gives -2, and "15
        // (shield)" gives 15.
        var match = Regex.Match(Text(field), @"(?<sign>[+-])?\s*(?<digits>\d+)");
        if (!match.Success)
        {
            return fallback;
        }

        var magnitude = int.Parse(match.Groups["digits"].Value, CultureInfo.InvariantCulture);
        return match.Groups["sign"].Value == "-" ? -magnitude : magnitude;
    }

    /// <summary>The character's name.</summary>
    public string Name => Text("CharacterName");

    /// <summary>The class name from "CLASS LEVEL", e.g. "Wizard 5/2" -> "Wizard".</summary>
    public string Class
    {
        get
        {
            // "Wizard 5/Cleric 4" gives "Wizard 5", then "Wizard". Text the pattern rejects is
            // returned whole.
            var text = Text("CLASS LEVEL").Split('/')[0].Trim();
            var match = Regex.Match(text, @"^(?<name>[A-Za-z' ]+?)\s*\d*$");
            return match.Success ? match.Groups["name"].Value.Trim() : text;
        }
    }

    /// <summary>The character level: the sum of any multiclass entries ("Wizard 5/Cleric 4").</summary>
    public int Level
    {
        get
        {
            // Sums every number in the field: "Wizard 5/Cleric 4" gives 9.
            var levels = Regex.Matches(Text("CLASS LEVEL"), @"\d+");
            return levels.Count == 0
                ? 0
                : levels.Sum(m => int.Parse(m.Value, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The ability score, e.g. Score("CHA") == 16.</summary>
    public int Score(string ability) => Number(ability, 0);

    /// <summary>The ability modifier, e.g. Modifier("STR") == 1. The Charisma modifier prints as "CHamod".</summary>
    public int Modifier(string ability)
        => Number(ModifierField(ability), 0);

    /// <summary>
    /// "STR" gives "STRmod". The lookup ignores case, so the prefix's case does not matter.
    /// </summary>
    private static string ModifierField(string ability)
        => ability.Equals("CHA", StringComparison.OrdinalIgnoreCase)
            ? "CHamod"
            : ability + "mod";

    /// <summary>A saving throw's total as printed on the sheet.</summary>
    public int SaveBonus(string abilityName)
        => Number("ST " + abilityName, 0);

    public int ProficiencyBonus => Number("ProfBonus", 0);

    public int ArmorClass => Number("AC", 0);
    public int MaxHitPoints => Number("MaxHP", 0);
    public int TemporaryHitPoints => Number("TempHP", 0);
    public int Initiative => Number("Init", 0);

    /// <summary>PP/GP/EP/SP/CP that are actually printed; a blank row is not a zero stash.</summary>
    public IReadOnlyList<(string Name, int Amount)> Coins()
    {
        // Listed smallest coin first, and results keep that order.
        var map = new (string Name, string Field)[] { ("Copper", "CP"), ("Silver", "SP"), ("Electrum", "EP"), ("Gold", "GP"), ("Platinum", "PP") };
        var results = new List<(string, int)>();
        // A blank field is left out rather than reported as 0. A filled field with no digits is
        // still reported, as 0.
        results.AddRange(from pair in map where Has(pair.Field) select (pair.Name, Number(pair.Field)));

        return results.AsReadOnly();
    }

    /// <summary>The hit die size, read off the hit-dice total, e.g. "4d20" -> 20, "5d20" -> 20.</summary>
    public int HitDieSides
    {
        get
        {
            // "4d20" gives 20. A blank or dice-free total gives 0.
            var match = Regex.Match(Text("Total"), @"\d*d(?<sides>\d+)");
            return match.Success ? int.Parse(match.Groups["sides"].Value, CultureInfo.InvariantCulture) : 0;
        }
    }

    /// <summary>
    /// A save is proficient when its modifier exceeds the raw ability modifier by exactly
    /// the proficiency bonus. The comparison is against the field as printed rather than
    /// against "is the box on".
    /// </summary>
    public bool IsSaveProficient(string ability, string abilityName)
        => ProficiencyBonus != 0 && SaveBonus(abilityName) - Modifier(ability) == ProficiencyBonus;

    /// <summary>"P" (and "E", which adds double) is what the skill's Prof box prints as text.</summary>
    public bool IsSkillProficient(string skillField)
        => Text(skillField + "Prof").Contains('P', StringComparison.OrdinalIgnoreCase)
           || Text(skillField + "Prof").Contains('E', StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Expertise alone also counts as proficient through IsSkillProficient.
    /// </summary>
    public bool IsSkillExpert(string skillField)
        => Text(skillField + "Prof").Contains('E', StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Attack and damage lines, in the order the sheet numbers them. Only named rows are
    /// kept.
    /// </summary>
    public IReadOnlyList<SheetWeapon> Weapons()
    {
        var results = new List<SheetWeapon>();
        // The first row's name and notes fields carry no number ("Wpn Name"), while damage and
        // attack fields always do ("Wpn1 Damage").
        for (var slot = 1; slot <= 5; slot++)
        {
            var name = Text(slot == 1 ? "Wpn Name" : $"Wpn Name {slot}");
            if (name.Length == 0)
            {
                continue;
            }

            var (dice, bonus, type) = ParseDamage(Text($"Wpn{slot} Damage"));
            results.Add(new SheetWeapon(
                name,
                Number($"Wpn{slot} AtkBonus", 0),
                dice,
                bonus,
                type,
                Text(slot == 1 ? "Wpn Notes 1" : $"Wpn Notes {slot}")));
        }

        return results;
    }

    /// <summary>
    /// Splits "1d12 +1 Slashing" into its parts. A damage line with no dice, such as the
    /// Dagger's "4 Piercing", is kept whole as a flat bonus.
    /// </summary>
    public static (string Dice, int Bonus, string Type) ParseDamage(string damage)
    {
        if (damage.Length == 0)
        {
            return (string.Empty, 0, string.Empty);
        }

        // Tried first because DamageParts needs a sign before a bonus. "4 Piercing" would fail it
        // and come back whole as dice.
        var flat = FlatDamage.Match(damage);
        if (flat.Success)
        {
            return (string.Empty, int.Parse(flat.Groups["flat"].Value, CultureInfo.InvariantCulture),
                    flat.Groups["type"].Value.Trim());
        }

        var match = DamageParts.Match(damage);
        if (!match.Success)
        {
            // Text neither pattern accepts is kept whole in Dice, so nothing is lost.
            return (damage.Trim(), 0, string.Empty);
        }

        // "+ 2" becomes "+2", then 2. "-1" gives -1.
        var bonusText = match.Groups["bonus"].Value.Replace(" ", string.Empty);
        var bonus = bonusText.Length == 0 ? 0 : int.Parse(bonusText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        return (match.Groups["dice"].Value.Trim(), bonus, match.Groups["type"].Value.Trim());
    }

    /// <summary>Equipment rows that are actually filled in.</summary>
    public IReadOnlyList<SheetItem> Equipment()
    {
        var results = new List<SheetItem>();
        // Scans "Eq Name0" to "Eq Name99" and skips gaps, so filled rows need not be contiguous.
        for (var slot = 0; slot < 100; slot++)
        {
            var name = Text($"Eq Name{slot}");
            if (name.Length == 0)
            {
                continue;
            }

            results.Add(new SheetItem(name, Number($"Eq Qty{slot}", 0)));
        }

        return results;
    }
}
