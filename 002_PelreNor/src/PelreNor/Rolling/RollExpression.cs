/*
 * String helpers for dice expressions built on the Dice library's Roller. Parts are tagged with
 * bracketed labels for display. Strip removes those tags before any roll, so a tagged expression
 * rolls the same as an untagged one.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Dice;

namespace PelreNor.Rolling;

public static class RollExpression
{
    private static readonly Regex Tags =
        new(@"\[\w*\]", RegexOptions.Compiled);

    private static readonly Regex DiceTerms =
        new(@"(?<count>\d*)d(?<sides>\d+)", RegexOptions.Compiled);

    public static string Tag(string label)
    {
        // Each character that is not a letter or digit becomes an underscore, so "Fire Bolt" gives
        // "[Fire_Bolt]" and an empty label gives "[Part]". Letters, digits and underscores all
        // match \w, so Strip removes every tag made here.
        string word = new(label.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        return word.Length == 0 ? "[Part]" : "[" + word + "]";
    }

    public static string Strip(string expression) => Tags.Replace(expression, string.Empty);

    /// <summary>
    /// A missing count means one die, and flat numbers are untouched. With factor 2, "d8 + 2d6 + 3"
    /// becomes "2d8 + 4d6 + 3". A count too large for int makes int.Parse throw.
    /// </summary>
    public static string ScaleDice(string expression, int factor)
    {
        return DiceTerms.Replace(expression, match =>
        {
            string countText = match.Groups["count"].Value;
            int count = countText.Length == 0
                ? 1
                : int.Parse(countText, NumberStyles.Integer, CultureInfo.InvariantCulture);
            return $"{count * factor}d{match.Groups["sides"].Value}";
        });
    }

    /// <summary>
    /// A term starting with a minus sign becomes a subtraction, so "1d8", "-2" and "3" join as "1d8
    /// - 2 + 3". The first term is kept as trimmed, sign included.
    /// </summary>
    public static string Join(IEnumerable<string> terms)
    {
        StringBuilder builder = new();
        foreach (string term in terms)
        {
            string trimmed = term.Trim();
            if (builder.Length == 0)
            {
                builder.Append(trimmed);
            }
            else if (trimmed.StartsWith('-'))
            {
                builder.Append(" - ").Append(trimmed[1..].TrimStart());
            }
            else
            {
                builder.Append(" + ").Append(trimmed);
            }
        }

        return builder.ToString();
    }

    public static bool TryValidate(string expression, out string error)
    {
        // Validation performs a real roll and discards the result.
        return TryRoll(expression, out _, out error);
    }

    public static bool TryRoll(string expression,
        [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out RollResult result, out string error)
    {
        // Tags are removed first, so an expression holding only tags counts as empty and fails
        // with "nothing to roll".
        string clean = Strip(expression).Trim();
        if (clean.Length == 0)
        {
            result = null;
            error = "nothing to roll";
            return false;
        }

        try
        {
            result = Roller.Roll(clean);
            error = string.Empty;
            return true;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException and not StackOverflowException)
        {
            result = null;
            error = ex.Message;
            return false;
        }
    }
}
