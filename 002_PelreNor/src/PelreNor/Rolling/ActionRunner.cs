using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>
/// Acting on whatever occupies an action slot: a spell is cast, a roll is rolled,
/// and anything else is reported as the action it is. The sheet decides what an
/// entry is worth; this only performs it.
/// </summary>
public static class ActionRunner
{
    /// <summary>
    /// Dispatches on Kind, then spends the action's counter whatever kind ran. Running out never
    /// stops the action. It only adds a remark to the narration.
    /// </summary>
    public static ActionOutcome Run(GameAccountantDbContext db, Character character, SheetEntry entry,
        ISet<string> activeConditions, int? castAtLevel = null)
    {
        // A "Spell" entry must carry its Spell, because Cast dereferences it without a check.
        ActionOutcome result = entry.Kind == "Spell"
            ? Cast(db, character, entry, activeConditions, castAtLevel)
            : entry.Kind == "RollPlan"
                ? Rolled(db, character, entry, activeConditions)
                : Reported(character, entry);

        string? note = SpendCounter(db, character, entry);
        if (note is null)
            return result;

        return result with { Narrative = NoteOnFirstLine(result.Narrative, note) };
    }

    /// <summary>
    /// Puts a spent-counter remark at the end of the narration's opening
    /// sentence rather than after it, so a line that opens with a heading and a
    /// flavour blockquote still carries the remark on its own first line instead
    /// of under the paragraph's close.
    /// </summary>
    private static string NoteOnFirstLine(string narrative, string note)
    {
        int lineEnd = narrative.IndexOf('\n');
        if (lineEnd < 0)
            return narrative + " " + note;

        string firstLine = narrative[..lineEnd];
        string withoutTrailingBreak = firstLine.TrimEnd();
        // Example: "A casts X.  \nSummary" gives "A casts X. {note}  \nSummary". The two trailing
        // spaces, a Markdown line break, stay after the note.
        return $"{withoutTrailingBreak} {note}{firstLine[withoutTrailingBreak.Length..]}{narrative[lineEnd..]}";
    }

    private static ActionOutcome Rolled(GameAccountantDbContext db, Character character, SheetEntry entry,
        ISet<string> activeConditions)
    {
        // A plain roll is never upcast, so it always passes zero slot steps.
        RollDefinition? plan = Definition(db, entry.Action?.RollDefinitionId);
        return plan is not null
            ? RollPlanRunner.Run(db, character, plan, activeConditions, 0)
            : new ActionOutcome(
                $"{character.Name} uses **{entry.Label}**, which has nothing describing what it rolls.",
                $"**{entry.Label}**", string.Empty, entry.Label);
    }

    private static ActionOutcome Cast(GameAccountantDbContext db, Character character, SheetEntry entry,
        ISet<string> activeConditions, int? castAtLevel)
    {
        Spell spell = entry.Spell!;
        KnownSpell? known = db.KnownSpells.FirstOrDefault(k => k.CharacterId == character.Id && k.SpellId == spell.Id);
        // Cantrips never scale. A null castAtLevel means the spell's own level. Steps count above
        // that level, so the slot named is Level + steps.
        int steps = spell.Level == 0 ? 0 : SpellScaling.SlotSteps(castAtLevel ?? spell.Level, spell.Level);
        string level = spell.Level == 0 ? "cantrip" : $"level {spell.Level}";
        if (steps > 0)
            level += $", using a level {spell.Level + steps} slot";

        // The roll plan belongs to the character's KnownSpell, not the Spell. A spell the
        // character does not know still casts, just with nothing rolled.
        RollDefinition? plan = Definition(db, known?.RollDefinitionId);

        if (plan is null)
        {
            return new ActionOutcome(
                $"{character.Name} casts **{spell.Name}** ({level}).  \n{spell.Summary}",
                $"**{spell.Name}**",
                $"Range {spell.Range} · {spell.CastingTime} · {spell.Duration}  ",
                spell.Name);
        }

        ActionOutcome rolled = RollPlanRunner.Run(db, character, plan, activeConditions, steps);
        return rolled with
        {
            Narrative = $"{character.Name} casts **{spell.Name}** ({level}).  \n{spell.Summary}  \n\n" +
                        rolled.Narrative,
            Label = spell.Name
        };
    }

    private static ActionOutcome Reported(Character character, SheetEntry entry)
    {
        return new ActionOutcome(
            $"{character.Name} takes the **{entry.Label}** action.",
            $"**{entry.Label}**", string.Empty, entry.Label);
    }

    private static RollDefinition? Definition(GameAccountantDbContext db, Guid? id)
    {
        // A null id returns null without querying.
        return id is null ? null : db.RollDefinitions.FirstOrDefault(d => d.Id == id);
    }

    /// <summary>
    /// Takes one off the counter an action is marked with, when that character
    /// has one of that name to draw from. Returns a remark for the log only when
    /// the character had run out: a roll that never consumed anything reports
    /// nothing of the kind, and spending a potion is not failing to.
    /// </summary>
    private static string? SpendCounter(GameAccountantDbContext db, Character character, SheetEntry entry)
    {
        string? label = entry.Action?.CounterLabel;
        if (string.IsNullOrWhiteSpace(label))
            return null;

        // Counters are matched by exact label within this character only. With no match there is
        // nothing to spend and nothing to report.
        Counter? counter = db.Counters.FirstOrDefault(c => c.CharacterId == character.Id && c.Label == label);
        if (counter is null)
            return null;

        // The count never goes below zero. At zero or less it is left untouched.
        if (counter.Count <= 0)
            return $"No **{label}** left to spend, so the tally stays as it is.";

        counter.Count -= 1;
        // Runs after the decrement so it sees the new count.
        InventoryCounters.MatchInventory(db, counter);
        return null;
    }
}
