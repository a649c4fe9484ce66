namespace PelreNor.Entities;

/// <summary>
/// An enemy action's display group, stored on EnemyAction.ActionGroup. Each maps to one
/// collapsible section in the Enemies view.
/// </summary>
public static class ActionGroup
{
    /// <summary>Main-section attacks made with a weapon anyone can pick up.</summary>
    public const string MainWeapon = "MainWeapon";

    /// <summary>Main-section attacks and options the stat block itself describes.</summary>
    public const string MainOther = "MainOther";

    /// <summary>
    /// These are stored as text on EnemyAction.ActionGroup, so renaming one strands saved actions
    /// outside their section.
    /// </summary>
    public const string Spell = "Spell";
    public const string Option = "Option";
    public const string Bonus = "Bonus";
    public const string Free = "Free";
}
