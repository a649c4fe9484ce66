// Stand-in for the dice library that `using Dice;` names, which no registry serves.
// It reads only the expressions that 002_PelreNor builds.

using System.Globalization;

namespace Dice;

/// <summary>
/// Rolls dice expressions such as "1d20cs20+5", "2d20kh1cs>=19-1", "2d4+2" and "2{1d12 + 3}kh1".
/// </summary>
/// <remarks>
/// What it reads, with spaces allowed around the signs and braces:
/// <code>
/// sum   := ['+' | '-'] term (('+' | '-') term)*
/// term  := number
///        | [count] 'd' sides [keep] ['cs' ['&gt;='] number]
///        | count '{' sum '}' [keep]
/// keep  := ('kh' | 'kl') number
/// </code>
/// "kh" keeps the highest, "kl" the lowest. "cs20" marks a die showing exactly 20 as critical,
/// "cs&gt;=19" one showing 19 or more; without it a die's top face is critical. A group rolls the
/// sum inside the braces count times and keeps whole totals.
/// </remarks>
public static class Roller
{
    /// <summary>Rolls the expression with fresh random dice.</summary>
    /// <exception cref="FormatException">The expression is not one this roller reads; the message says why.</exception>
    public static RollResult Roll(string expression)
    {
        ArgumentNullException.ThrowIfNull(expression);
        return new Reader(expression.Trim()).Roll();
    }

    /// <summary>Reads an expression and rolls it as it goes.</summary>
    private sealed class Reader(string text)
    {
        private const int MostDice = 1000;
        private int pos;

        public RollResult Roll()
        {
            if (text.Length == 0)
                throw new FormatException("nothing to roll");

            var dice = new List<DieResult>();
            var (total, shown) = Sum(dice);
            if (pos < text.Length)
                throw Error($"expected '+' or '-', found {Found()}");
            return new RollResult(text, total, dice, shown);
        }

        /// <summary>Terms joined by plus and minus; the first may carry a sign of its own.</summary>
        private (int Total, string Shown) Sum(List<DieResult> dice)
        {
            int total = 0;
            string shown = "";
            for (bool first = true; ; first = false)
            {
                SkipSpaces();
                int sign = Accept("-") ? -1 : 1;
                if (sign > 0 && !Accept("+") && !first)
                    return (total, shown);

                var (value, next) = Term(dice);
                total += sign * value;
                shown += (first ? (sign > 0 ? "" : "-") : (sign > 0 ? " + " : " - ")) + next;
            }
        }

        private (int Total, string Shown) Term(List<DieResult> dice)
        {
            SkipSpaces();
            int? count = Number();
            if (Accept("d"))
                return Pool(count ?? 1, dice);
            if (count is int times && Accept("{"))
                return Group(times, dice);
            if (count is int flat)
                return (flat, flat.ToString(CultureInfo.InvariantCulture));
            throw Error($"expected a number or dice, found {Found()}");
        }

        /// <summary>"NdS" with an optional keep and critical threshold, rolled.</summary>
        private (int Total, string Shown) Pool(int count, List<DieResult> dice)
        {
            int sides = Number() ?? throw Error("expected the number of sides after 'd'");
            CheckCount(count, "dice");
            if (sides < 1)
                throw Error("a die needs at least one side");

            var faces = new int[count];
            for (int i = 0; i < count; i++)
                faces[i] = Random.Shared.Next(1, sides + 1);
            bool[] kept = Keep(faces);

            // "cs20" is critical on exactly 20 and "cs>=19" on 19 or more; without it, on the top face.
            bool threshold = Accept("cs");
            bool atLeast = threshold && Accept(">=");
            int critical = threshold ? Number() ?? throw Error("expected a number after 'cs'") : sides;

            int total = 0;
            var shown = new List<string>();
            for (int i = 0; i < count; i++)
            {
                int face = faces[i];
                var flags = DieFlags.None;
                if (kept[i])
                {
                    total += face;
                    if (atLeast ? face >= critical : face == critical)
                        flags |= DieFlags.Critical;
                    if (face == 1)
                        flags |= DieFlags.Fumble;
                }

                dice.Add(new DieResult(face, DieType.Normal, flags, !kept[i]));
                shown.Add(kept[i] ? $"{face}" : $"{face} dropped");
            }

            return (total, "[" + string.Join(", ", shown) + "]");
        }

        /// <summary>"N{...}" with an optional keep: the inner sum rolled N times, whole totals kept or dropped.</summary>
        private (int Total, string Shown) Group(int count, List<DieResult> dice)
        {
            CheckCount(count, "repetitions of a group");
            int start = pos;
            var totals = new int[count];
            var shown = new string[count];
            var rolled = new List<DieResult>[count];
            for (int i = 0; i < count; i++)
            {
                // Each repetition reads the same text again and rolls its own dice.
                pos = start;
                rolled[i] = [];
                (totals[i], shown[i]) = Sum(rolled[i]);
                SkipSpaces();
                if (!Accept("}"))
                    throw Error($"expected '}}' to close the group, found {Found()}");
            }

            bool[] kept = Keep(totals);
            int total = 0;
            var parts = new List<string>();
            for (int i = 0; i < count; i++)
            {
                total += kept[i] ? totals[i] : 0;
                dice.AddRange(kept[i] ? rolled[i] : rolled[i].Select(die => die with { Flags = DieFlags.None, Dropped = true }));
                parts.Add($"{shown[i]} = {totals[i]}" + (kept[i] ? "" : " dropped"));
            }

            return (total, "{" + string.Join("; ", parts) + "}");
        }

        /// <summary>Reads an optional "khN" or "klN" and says which of the values stay in the total.</summary>
        private bool[] Keep(int[] values)
        {
            bool[] kept = Enumerable.Repeat(true, values.Length).ToArray();
            bool highest = Accept("kh");
            if (!highest && !Accept("kl"))
                return kept;

            int keep = Number() ?? throw Error("expected how many to keep after 'kh' or 'kl'");
            if (keep < 1 || keep > values.Length)
                throw Error($"cannot keep {keep} of {values.Length}");

            var order = Enumerable.Range(0, values.Length);
            order = highest ? order.OrderByDescending(i => values[i]) : order.OrderBy(i => values[i]);
            foreach (int dropped in order.Skip(keep))
                kept[dropped] = false;

            return kept;
        }

        private void CheckCount(int count, string what)
        {
            if (count < 1 || count > MostDice)
                throw Error($"{count} {what} is not between 1 and {MostDice}");
        }

        private int? Number()
        {
            int start = pos;
            while (pos < text.Length && char.IsAsciiDigit(text[pos]))
                pos++;
            if (pos == start)
                return null;
            if (!int.TryParse(text.AsSpan(start, pos - start), NumberStyles.None, CultureInfo.InvariantCulture, out int value))
                throw Error($"{text[start..pos]} is too large a number");

            return value;
        }

        private bool Accept(string token)
        {
            if (!text.AsSpan(pos).StartsWith(token, StringComparison.Ordinal))
                return false;

            pos += token.Length;
            return true;
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        private string Found() => pos == text.Length ? "the end" : $"'{text[pos]}'";

        private FormatException Error(string what) =>
            new($"cannot roll \"{text}\": {what} (at character {pos + 1})");
    }
}
