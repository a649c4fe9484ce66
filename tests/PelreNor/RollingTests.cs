/*
 * Checks how roll plans become dice expressions and results. One test acts on seeded sheet entries
 * through `ActionRunner`. The others build plans in memory with `Plan` and `Run` and call
 * `RollPlanRunner.RunPlan` directly. A `TestScenario` can force a hit, miss or critical so the
 * combined damage expression comes out fixed; with none, real dice are rolled and only the shape
 * of the text is checked. `AttackPipeline.Build` is also checked on its own, and its output is fed
 * to `Dice.Roller`.
 */
using PelreNor;
using PelreNor.Entities;
using PelreNor.Rolling;

namespace Tests;

public class RollingTests
{
    /// <summary>
    /// `Single` throws if the label is missing from the sheet or appears twice.
    /// </summary>
    private static SheetEntry Entry(GameAccountantDbContext db, Character character, string label) =>
        CharacterSheet.Entries(db, character.Id).Single(e => e.Label == label);

    [Fact]
    public void ActingOnSheetEntriesRollsTheirPlansAndSpendsCounters()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var boudicca = db.Characters.Single(c => c.Name == "Boudicca");
        var jebb = db.Characters.Single(c => c.Name == "Jebb");
        var none = new HashSet<string>();

        // The axe's damage check matches both 1d12 and 2d12, so the assertion holds whether or not
        // the attack rolled a critical.
        var axe = ActionRunner.Run(db, boudicca, Entry(db, boudicca, "Greataxe +1"), none);
        Assert.Contains("Greataxe +1: 1d20cs20+6 =>", axe.Detail);
        // Only a natural 1 misses; anything else rolls the damage (doubled dice on a critical).
        Assert.Equal(!axe.Narrative.Contains("Whiff"), axe.Detail.Contains("d12 [Base] + 4 [Base_Bonus]"));

        // The Raging toggle adds a Rage damage term, and only when the attack did not whiff.
        var raging = ActionRunner.Run(db, boudicca, Entry(db, boudicca, "Greataxe +1"), new HashSet<string> { "Raging" });
        Assert.Equal(!raging.Narrative.Contains("Whiff"), raging.Detail.Contains("[Rage]"));

        var bolt = ActionRunner.Run(db, jebb, Entry(db, jebb, "Fire Bolt"), none);
        Assert.Contains("Fire Bolt: 1d20cs20+", bolt.Detail);
        Assert.Equal(!bolt.Narrative.Contains("Whiff"), bolt.Detail.Contains("d10 [Fire_Bolt]"));

        // The last argument is the slot level: Moonbeam rolls 2d10 at level 2 and one more die at
        // level 3.
        Assert.Contains("Damage: 2d10 =>", ActionRunner.Run(db, jebb, Entry(db, jebb, "Moonbeam"), none, 2).Detail);
        var upcast = ActionRunner.Run(db, jebb, Entry(db, jebb, "Moonbeam"), none, 3);
        Assert.Contains("using a level 3 slot", upcast.Narrative);
        Assert.Contains("Damage: 3d10 =>", upcast.Detail);

        // Two potions: two spent, the third finds none and leaves the tally alone.
        var potions = db.Counters.Single(c => c.CharacterId == boudicca.Id && c.Label == "Potions");
        // The seed gives Boudicca two potions.
        Assert.Equal(2, potions.Count);
        // `ToList` forces all three runs now and in order, before the count is read.
        var drinks = Enumerable.Range(0, 3).Select(_ => ActionRunner.Run(db, boudicca, Entry(db, boudicca, "Use Potion"), none)).ToList();
        Assert.Equal(0, potions.Count);
        Assert.Equal([false, false, true], drinks.Select(d => d.Narrative.Contains("No **Potions** left")));
    }

    private static (RollDefinition, List<RollPart>) Plan(params RollPart[] parts)
    {
        // Parts get orders 10, 20, 30… in argument order; `order += 10` both increments and
        // assigns.
        var definition = new RollDefinition { Id = Guid.NewGuid(), Label = "Test" };
        var order = 0;
        foreach (var part in parts)
        {
            part.RollDefinitionId = definition.Id;
            part.Order = order += 10;
        }
        return (definition, parts.ToList());
    }

    private static RollPlanResult Run(GameAccountantDbContext db, Character character, TestScenario? scenario,
        int slotSteps, params RollPart[] parts)
    {
        var (definition, list) = Plan(parts);
        // Passes no toggles. A null scenario rolls real dice, and `slotSteps` is the number of
        // upcast steps.
        return RollPlanRunner.RunPlan(db, character, definition, list, new HashSet<string>(), scenario, slotSteps);
    }

    /// <summary>
    /// The attack part has a flat bonus of 5. Base is 1d8 + 3 on a hit, with its dice doubled on a
    /// critical. Brutal has only a critical expression, and Graze is a flat 3 applied on a miss.
    /// </summary>
    private static RollPart[] Weapon() =>
    [
        new RollPart { Kind = "Attack", Label = "Axe", FlatBonus = 5 },
        new RollPart { Kind = "Damage", Label = "Base", Expression = "1d8", FlatBonus = 3, AppliesWhen = "OnHit", CritRule = "DoubleDice" },
        new RollPart { Kind = "Damage", Label = "Brutal", CritRule = "Extra", CriticalExpression = "1d6", AppliesWhen = "OnHit" },
        new RollPart { Kind = "Damage", Label = "Graze", Expression = "3", AppliesWhen = "OnMiss" },
    ];

    [Fact]
    public void AScenarioForcesHitCriticalAndMissWithTheirCriticalRules()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var boudicca = db.Characters.Single(c => c.Name == "Boudicca");

        // A forced hit rolls no attack die. Brutal adds nothing outside a critical, and Graze is
        // skipped.
        var hit = Run(db, boudicca, new TestScenario(Hit: true), 0, Weapon());
        Assert.True(hit.Parts[0].Forced);
        Assert.Empty(hit.Parts[0].Rolls);
        Assert.Equal("1d8 [Base] + 3 [Base_Bonus]", hit.CombinedExpression);

        // A critical doubles the dice, not the bonus, and adds the Extra part's dice.
        var critical = Run(db, boudicca, new TestScenario(Critical: true), 0, Weapon());
        Assert.True(critical.Parts[0].Critical);
        Assert.Equal("2d8 [Base] + 3 [Base_Bonus] + 1d6 [Brutal_Crit]", critical.CombinedExpression);

        // On a miss Base is skipped with the stated reason, so Graze alone forms the damage.
        var miss = Run(db, boudicca, new TestScenario(Hit: false), 0, Weapon());
        Assert.False(miss.Parts[1].Applied);
        Assert.Equal("the attack missed", miss.Parts[1].SkipReason);
        Assert.Equal("3 [Graze]", miss.CombinedExpression);

        // A scenario that only records a save result still rolls the attack.
        var rolled = Run(db, boudicca, new TestScenario(SaveSucceeded: true), 0, Weapon());
        // Not forced, so the attack has its one real roll.
        Assert.False(rolled.Parts[0].Forced);
        Assert.Single(rolled.Parts[0].Rolls);
    }

    [Fact]
    public void AttackExpressionsFollowTheCriticalRangeAndCancelAdvantageAgainstDisadvantage()
    {
        // The arguments are bonus, advantage, disadvantage and an optional critical threshold.
        // Without a threshold, a critical is exactly 20; with 19 it becomes "cs>=19". Advantage
        // and disadvantage together cancel back to one d20.
        Assert.Equal("1d20cs20+5", AttackPipeline.Build(5, false, false));
        Assert.Equal("1d20cs>=19+5", AttackPipeline.Build(5, false, false, 19));
        Assert.Equal("2d20kh1cs20+5", AttackPipeline.Build(5, true, false));
        Assert.Equal("2d20kl1cs20-1", AttackPipeline.Build(-1, false, true));
        Assert.Equal("1d20cs20+5", AttackPipeline.Build(5, true, true));

        using var save = new TempSave();
        using var db = save.Open();
        var boudicca = db.Characters.Single(c => c.Name == "Boudicca");
        // The character's `CriticalOn` reaches the resolved attack expression.
        boudicca.CriticalOn = 19;
        var attack = Run(db, boudicca, null, 0, new RollPart { Kind = "Attack", Label = "Axe", FlatBonus = 5 });
        Assert.Equal("1d20cs>=19+5", attack.Parts[0].ResolvedExpression);

        // The kept die alone decides: advantage keeps the higher, so a critical's die is the kept one.
        for (var i = 0; i < 200; i++)
        {
            // `Roller` flags Critical and Fumble only on kept dice. With kh1 a 20 is always the
            // kept die, and a kept 1 means both dice showed 1, so both flags track the total
            // exactly.
            var roll = Dice.Roller.Roll(AttackPipeline.Build(0, true, false));
            var outcome = AttackPipeline.ReadOutcome(roll);
            Assert.Equal(roll.Value == 20, outcome.Critical);
            Assert.Equal(roll.Value == 1, outcome.Fumble);
        }
    }

    [Fact]
    public void RepeatsAndScalingShapeTheDamage()
    {
        using var save = new TempSave();
        using var db = save.Open();
        var jebb = db.Characters.Single(c => c.Name == "Jebb");

        // Repeat 3 in the default mode writes the term three times into one combined expression.
        var combined = Run(db, jebb, null, 0, new RollPart { Kind = "Damage", Label = "Dart", Expression = "1d4", Repeat = 3 });
        Assert.Equal("1d4 [Dart] + 1d4 [Dart] + 1d4 [Dart]", combined.CombinedExpression);

        var separate = Run(db, jebb, null, 0,
            new RollPart { Kind = "Damage", Label = "Dart", Expression = "1d4", Repeat = 3, RepeatMode = "Separate" });
        // Separate repeats roll each copy on its own, with no combined expression, and the part's
        // total is the sum of the three rolls.
        Assert.Null(separate.CombinedExpression);
        Assert.Equal(3, separate.Parts[0].Rolls.Count);
        Assert.Equal(separate.Parts[0].Rolls.Sum(r => r.Value), separate.Parts[0].Total);

        var upcast = new RollPart { Kind = "Damage", Label = "Beam", Expression = "2d10", ScalesWith = "SlotLevel", ScaleExpression = "1d10" };
        // Two slot steps add the scale expression twice: 2d10 + 1d10 + 1d10 = 4d10.
        Assert.Equal("4d10 [Beam]", Run(db, jebb, null, 2, upcast).CombinedExpression);

        var cantrip = new RollPart { Kind = "Damage", Label = "Bolt", Expression = "1d10", ScalesWith = "CharacterLevel", ScaleExpression = "1d10" };
        jebb.Level = 4;
        // Character-level scaling ignores slot steps: at level 4 three steps add nothing, and at
        // level 11 two extra 1d10 make 3d10.
        Assert.Equal("1d10 [Bolt]", Run(db, jebb, null, 3, cantrip).CombinedExpression);
        jebb.Level = 11;
        Assert.Equal("3d10 [Bolt]", Run(db, jebb, null, 0, cantrip).CombinedExpression);

        // A label's tag in any alphabet is stripped again before the roll.
        var accented = Run(db, jebb, null, 0, new RollPart { Kind = "Damage", Label = "Épée", Expression = "1d8" });
        // The accented label stays as written in the tag, and the roll succeeds with no error.
        Assert.Equal("1d8 [Épée]", accented.CombinedExpression);
        Assert.Null(accented.CombinedError);
    }
}
