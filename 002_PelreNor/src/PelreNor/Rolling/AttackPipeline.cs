using System.Globalization;

namespace PelreNor.Rolling;

/// <summary>
/// The canned pipeline that is "how an attack roll works" in this system: roll
/// the d20 twice when exactly one of advantage or disadvantage applies, and read
/// it as a critical threat at or above a chosen number. None of that depends on
/// where the numbers came from, so a spell attack, a weapon attack and any other
/// feature all run one pipeline.
/// </summary>
public static class AttackPipeline
{
    /// <param name="toHitBonus">
    /// Everything the source adds to the d20 before it is compared with the target
    /// number, written as a constant after the die.
    /// </param>
    /// <param name="criticalOn">
    /// The number the d20 must meet or beat to count as a critical threat. Twenty
    /// is written plainly; anything lower is written as a threshold.
    /// </param>
    public static string Build(int toHitBonus, bool hasAdvantage, bool hasDisadvantage, int criticalOn = 20)
    {
        // Advantage and disadvantage together cancel to a single d20.
        if (hasAdvantage && hasDisadvantage)
        {
            hasAdvantage = false;
            hasDisadvantage = false;
        }

        string pool = hasAdvantage ? "2d20kh1" : hasDisadvantage ? "2d20kl1" : "1d20";
        // Anything from 20 up collapses to cs20. Example: Build(5, true, false, 19) gives
        // "2d20kh1cs>=19+5".
        string critical = criticalOn >= 20 ? "cs20" : $"cs>={criticalOn.ToString(CultureInfo.InvariantCulture)}";
        string sign = toHitBonus < 0 ? "-" : "+";
        // The sign is written separately, so a zero bonus still reads "+0" and -1 reads "-1".
        // Invariant culture keeps the digits unlocalised. Math.Abs throws OverflowException for
        // int.MinValue.
        return $"{pool}{critical}{sign}{Math.Abs(toHitBonus).ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Whether a rolled attack threatened a critical and whether it fumbled, read
    /// from the flags on its ordinary dice, skipping any die marked as a failure.
    /// </summary>
    public static (bool Critical, bool Fumble) ReadOutcome(Dice.RollResult roll)
    {
        bool critical = false;
        bool fumble = false;
        foreach (Dice.DieResult die in roll.Values)
        {
            if (die.DieType != Dice.DieType.Normal || die.Flags.HasFlag(Dice.DieFlags.Failure))
                continue;

            // Any qualifying die sets a flag, so both can come back true.
            critical |= die.Flags.HasFlag(Dice.DieFlags.Critical);
            fumble |= die.Flags.HasFlag(Dice.DieFlags.Fumble);
        }

        return (critical, fumble);
    }
}
