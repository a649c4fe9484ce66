using PelreNor.Entities;

namespace PelreNor;

/// <summary>Hit-point arithmetic. Hit points live as damage taken; temporary hit points are spent
/// first and never contribute to the maximum.</summary>
public static class HitPoints
{
    /// <summary>How close to zero counts as hurt and as critical.</summary>
    public const double HurtBelow = 0.5;

    /// <summary>
    /// The boundaries are exclusive, so a fraction of exactly 0.25 is hurt, not critical. IsHurt
    /// and IsCritical are never both true.
    /// </summary>
    public const double CriticalBelow = 0.25;

    /// <summary>The maximum, including any standing adjustment to it.</summary>
    public static int Maximum(Actor actor)
        => actor.MaxHitPoints + (actor is Character character ? character.MaxHitPointsAdjust : 0);

    /// <summary>The hit points remaining. Temporary hit points are not part of this.</summary>
    public static int Current(Actor actor) => Math.Max(0, Maximum(actor) - actor.Damage);

    /// <summary>Spends temporary hit points first and returns how many were spent here; the rest
    /// goes to <see cref="Actor.Damage"/>.</summary>
    public static int Take(Actor actor, int amount)
    {
        // Zero or negative amounts do nothing, so Take cannot be used to heal.
        if (amount <= 0)
        {
            return 0;
        }

        var absorbed = 0;
        if (actor is Character character && character.TempHitPoints > 0)
        {
            absorbed = Math.Min(character.TempHitPoints, amount);
            character.TempHitPoints -= absorbed;
        }

        // Example: 8 temporary hit points and 12 damage spend all 8, add 4 to Damage and return 8.
        actor.Damage += amount - absorbed;
        return absorbed;
    }

    /// <summary>Heals always reduce accumulated damage; temporary hit points are never affected.</summary>
    public static void Heal(Actor actor, int amount)
    {
        if (amount > 0)
        {
            // Damage floors at zero, so healing past the maximum does not bank hit points.
            actor.Damage = Math.Max(0, actor.Damage - amount);
        }
    }

    /// <summary>The damage that leaves the actor at the given current hit points, clamped between
    /// zero and the maximum.</summary>
    public static int DamageFor(Actor actor, int currentHitPoints)
        => Math.Max(0, Maximum(actor) - Math.Clamp(currentHitPoints, 0, Maximum(actor)));

    /// <summary>Under half the maximum, but not yet critical.</summary>
    public static bool IsHurt(double fraction) => fraction < HurtBelow && fraction >= CriticalBelow;

    /// <summary>Under a quarter of the maximum.</summary>
    public static bool IsCritical(double fraction) => fraction < CriticalBelow;
}
