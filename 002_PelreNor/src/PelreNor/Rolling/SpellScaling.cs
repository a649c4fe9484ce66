using System.Globalization;
using System.Text.RegularExpressions;
using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>
/// "At Higher Levels" as arithmetic instead of a sentence a person reads.
///
/// The level steps arrive when the attack is built: the user picks the slot, and the character's
/// sheet says what level the character is on. Everything else is already in the parts.
/// </summary>
public static class SpellScaling
{
    /// <summary>Character level at which each successive cantrip step applies.</summary>
    private static readonly int[] CantripLevels = [5, 11, 17];

    private static readonly Regex SingleTerm =
        new(@"^(?<count>\d*)d(?<sides>\d+)$", RegexOptions.Compiled);

    /// <summary>
    /// Counts the thresholds reached: level 11 passes 5 and 11, giving 2 steps.
    /// </summary>
    public static int CantripSteps(int characterLevel) =>
        CantripLevels.Count(threshold => characterLevel >= threshold);

    /// <summary>
    /// A slot at or below the spell's level adds nothing; slot 5 for a level 3 spell gives 2.
    /// </summary>
    public static int SlotSteps(int castLevel, int spellLevel) => Math.Max(0, castLevel - spellLevel);

    /// <summary>Steps that drive a part's geometric scaling for this cast.</summary>
    public static int StepsFor(RollPart part, int characterLevel, int slotSteps) => part.ScalesWith switch
    {
        "SlotLevel" => slotSteps,
        "CharacterLevel" => CantripSteps(characterLevel),
        _ => 0,
    };

    /// <summary>
    /// Adds <paramref name="scaleExpression"/> once per step to <paramref name="baseExpression"/>.
    ///
    /// Matching dice fold into one run, because "8d6 + 1d6" is accurate and unreadable and a roll
    /// entered as 8d6 would otherwise come back transformed. Anything that is not a single run of
    /// one die size is joined by plus, which is exactly what the sentence it came from asked for.
    /// </summary>
    public static string Grow(string baseExpression, string scaleExpression, int steps)
    {
        // With no steps or no scale expression, the base comes back untrimmed.
        if (steps <= 0 || string.IsNullOrWhiteSpace(scaleExpression))
        {
            return baseExpression;
        }

        string added = RollExpression.ScaleDice(scaleExpression.Trim(), steps);
        string baseTrimmed = baseExpression.Trim();
        if (baseTrimmed.Length == 0)
        {
            return added;
        }

        Match baseTerm = SingleTerm.Match(baseTrimmed);
        Match addedTerm = SingleTerm.Match(added);
        // Folds only when both are one run of the same die size, e.g. base "8d6" and added "2d6"
        // give "10d6".
        if (baseTerm.Success && addedTerm.Success &&
            baseTerm.Groups["sides"].Value == addedTerm.Groups["sides"].Value)
        {
            int count = Count(baseTerm) + Count(addedTerm);
            return $"{count}d{baseTerm.Groups["sides"].Value}";
        }

        // Different die sizes or compound terms are joined, e.g. "1d8" and "2d6" give "1d8 + 2d6".
        return baseTrimmed + " + " + added;
    }

    /// <summary>
    /// An empty count means one die, so "d6" counts as 1.
    /// </summary>
    private static int Count(Match term) =>
        term.Groups["count"].Value.Length == 0
            ? 1
            : int.Parse(term.Groups["count"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
}
