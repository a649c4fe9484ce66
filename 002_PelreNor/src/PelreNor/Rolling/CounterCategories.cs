using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling;

/// <summary>
/// Assigns every <see cref="Counter"/> its display tab from its label: "Health", "AtEase" or "Combat". Labels none of the
/// rules match are combat resources, which is why the fallthrough is the default.
/// </summary>
public static class CounterCategories
{
    public static string Classify(string label)
    {
        // Hit Dice and Death Save are tested first, so a label naming one of them is Health even
        // if it also mentions a potion.
        if (Mentions(label, "Hit Dice") || Mentions(label, "Death Save")) return "Health";
        // "Healing Potion" and plain "Potions" are Health. "Potion of Speed" is AtEase.
        if (Mentions(label, "Potion"))
            return Mentions(label, "Heal") || label.Trim().Equals("Potions", System.StringComparison.OrdinalIgnoreCase)
                ? "Health" : "AtEase";
        if (Mentions(label, "Ration")) return "AtEase";
        return "Combat";
    }

    /// <summary>
    /// Whether the stem occurs in the label, ignoring case, at the start of a word — that is, at the start of the label or
    /// after anything other than a letter.
    /// </summary>
    private static bool Mentions(string label, string stem)
    {
        for (int at = label.IndexOf(stem, System.StringComparison.OrdinalIgnoreCase);
             at >= 0;
             at = label.IndexOf(stem, at + 1, System.StringComparison.OrdinalIgnoreCase))
        {
            // This is only a word-start test, so "Rations" matches Ration but "Operation" does
            // not. The search resumes one past each rejected match, so a later word start still
            // counts.
            if (at == 0 || !char.IsLetter(label[at - 1])) return true;
        }
        return false;
    }

    /// <summary>Tags every counter that has no display tab, and saves only when there was one.</summary>
    public static void EnsureAll(GameAccountantDbContext db)
    {
        // An empty tab counts as untagged. Deleted counters are tagged as well.
        var untagged = db.Counters.IgnoreQueryFilters()
            .Where(c => c.DisplayTab == null || c.DisplayTab == "").ToList();
        if (untagged.Count == 0) return;

        foreach (var counter in untagged) counter.DisplayTab = Classify(counter.Label);
        db.SaveChanges();
    }
}
