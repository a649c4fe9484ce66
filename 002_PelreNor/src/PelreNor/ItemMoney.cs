using System.Globalization;

namespace PelreNor;

/// <summary>How a stack's worth is said in words: gold, silver and copper, largest amounts first.
/// Cost is kept in copper, so <c>5870</c> is <c>58 gp 7 sp</c>. Both ways live here, so a word the
/// screen prints is always one it reads back: <see cref="TryParse"/> and <see cref="Format"/>.</summary>
public static class ItemMoney
{
    public const int CopperPerSilver = 10;
    public const int CopperPerGold = 100;

    /// <summary>The value in the largest coins it fits into, the empty value as one dash. A negative
    /// value keeps its sign on the largest coin.</summary>
    public static string Format(int copper)
    {
        if (copper == 0)
        {
            // TryParse reads this dash back as zero, so an empty value round-trips.
            return "—";
        }

        var sign = copper < 0 ? "-" : string.Empty;
        var value = Math.Abs(copper);
        var gold = value / CopperPerGold;
        // Example: 5870 gives 58 gold, 70 / 10 = 7 silver and 0 copper, printed "58 gp 7 sp".
        var silver = value % CopperPerGold / CopperPerSilver;
        var coppers = value % CopperPerSilver;

        var parts = new List<string>();
        if (gold > 0)
        {
            parts.Add($"{gold} gp");
        }

        if (silver > 0)
        {
            parts.Add($"{silver} sp");
        }

        if (coppers > 0)
        {
            parts.Add($"{coppers} cp");
        }

        return sign + string.Join(' ', parts);
    }

    /// <summary>Reads a value as a player would write it: a dash (no value), or digits followed by
    /// coins - <c>gp</c> <c>gold</c> <c>g</c>, <c>sp</c> <c>silver</c> <c>s</c>, <c>cp</c>
    /// <c>copper</c> <c>c</c>, as many pairs as given. A bare number is gold. Spacing between the
    /// parts is not required, so all of <c>4 sp 3 cp</c> <c>4sp 3cp</c> <c>4s3c</c> are one value.
    /// Unparseable text returns false.</summary>
    public static bool TryParse(string text, out int copper)
    {
        copper = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var source = text.Trim();
        if (source is "—" or "-")
        {
            return true;
        }

        // Only one leading sign is allowed; a second dash reaches the digit check and fails.
        var negative = source.StartsWith('-');
        if (negative)
        {
            source = source[1..];
        }

        var total = 0;
        var any = false;
        var index = 0;
        while (index < source.Length)
        {
            while (index < source.Length && char.IsWhiteSpace(source[index]))
            {
                index++;
            }

            if (index >= source.Length)
            {
                break;
            }

            // Every pair must start with digits, so a coin word with no amount fails the whole
            // parse.
            if (!char.IsAsciiDigit(source[index]))
            {
                return false;
            }

            var digitsStart = index;
            while (index < source.Length && char.IsAsciiDigit(source[index]))
            {
                index++;
            }

            // NumberStyles.None allows digits only, and a digit run past int range fails here.
            if (!int.TryParse(source.AsSpan(digitsStart, index - digitsStart), NumberStyles.None, CultureInfo.InvariantCulture, out var amount))
            {
                return false;
            }

            while (index < source.Length && char.IsWhiteSpace(source[index]))
            {
                index++;
            }

            var wordStart = index;
            while (index < source.Length && char.IsAsciiLetter(source[index]))
            {
                index++;
            }

            // No word means gold, so "3 4" is 3 gp plus 4 gp and "4 sp 3" is 340 copper.
            var per = source[wordStart..index].ToLowerInvariant() switch
            {
                "gp" or "gold" or "g" or "" => CopperPerGold,
                "sp" or "silver" or "s" => CopperPerSilver,
                "cp" or "copper" or "c" => 1,
                _ => -1,
            };

            if (per < 0)
            {
                return false;
            }

            // This rejects a total past int.MaxValue instead of wrapping. The check is written as
            // a division so the test itself cannot overflow.
            if (amount > (int.MaxValue - total) / per)
            {
                return false;
            }

            total += amount * per;

            any = true;
        }

        if (!any)
        {
            return false;
        }

        // The sign applies to the whole sum, matching Format. "-1 gp 5 sp" reads as -150 and
        // prints back the same.
        copper = negative ? -total : total;
        return true;
    }

    /// <summary>Pounds the way a sheet reads them (15.25 lb), the empty value as one dash.</summary>
    public static string FormatWeight(double pounds)
        => pounds == 0 ? "—" : pounds.ToString("0.##", CultureInfo.InvariantCulture) + " lb";
}
