namespace PelreNor.Entities;

/// <summary>
/// How an enemy action is performed, stored on EnemyAction.Kind. ActionType carries the
/// action-economy slot (Action, Bonus Action, Hostile Reaction); Kind says what sort of
/// thing it is. If you add a kind, add its constant here and handle it in EnemyActionEditor.
/// </summary>
public static class ActionKind
{
    /// <summary>Attacks and flat effects, both already expressed as a RollPlan.</summary>
    public const string RollPlan = "RollPlan";

    /// <summary>Turns the actor's own condition or concentration on or off.</summary>
    public const string Toggle = "Toggle";

    /// <summary>Casts a spell from SpellKey; how it lands comes from that spell's data.</summary>
    public const string Spell = "Spell";

    /// <summary>A free-text action the app does nothing with.</summary>
    public const string Utility = "Utility";
}
