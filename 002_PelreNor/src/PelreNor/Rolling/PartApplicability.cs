using System.Collections.Generic;
using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>
/// Decides whether a roll part applies to this press, given what the preceding parts have produced and which conditions
/// are active. A skipped part leaves the combined expression unchanged and reports the condition that held it back.
/// </summary>
public static class PartApplicability
{
    /// <summary>Returns true and leaves <paramref name="skipReason"/> null when the part applies; otherwise false and a
    /// short reason such as "the attack missed".</summary>
    public static bool Applies(RollPart part, RollState state, ISet<string> activeConditions, out string skipReason)
    {
        // The trigger condition is checked first, so its reason wins over AppliesWhen. The names
        // are compared by the set's own comparer.
        if (!string.IsNullOrWhiteSpace(part.TriggerConditionName) && !activeConditions.Contains(part.TriggerConditionName))
        {
            skipReason = "condition " + part.TriggerConditionName + " is not active";
            return false;
        }

        // With no attack yet, Hit is null: OnHit applies, OnMiss does not. With no save result,
        // OnFailedSave applies, OnSuccessfulSave does not. An unknown AppliesWhen always applies.
        skipReason = part.AppliesWhen switch
        {
            "OnHit" when state.Hit == false => "the attack missed",
            "OnCriticalHit" when !state.Critical => "needs a critical hit",
            "OnMiss" when state.Hit != false => "needs the attack to miss",
            "OnFailedSave" when state.SaveSucceeded == true => "the save succeeded",
            "OnSuccessfulSave" when state.SaveSucceeded != true => "needs a successful save",
            _ => null,
        };
        return skipReason == null;
    }
}
