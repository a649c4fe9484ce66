/*
 * Converts each character's combat actions and known spells into roll definitions, each with
 * ordered roll parts. Known spells that still lack a definition are then linked to the library.
 * EnsureAll handles one character at a time: actions, then spells, then library links. All three
 * steps share one set of taken labels, so every new definition gets a label unique to that
 * character. Rows that already point to a roll definition are skipped, so running it again does
 * not create duplicates. Nothing is persisted until the single SaveChanges at the end.
 */
using System.Globalization;
using PelreNor.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelreNor.Rolling
{
    /// <summary>
    /// Translates the prototype's combat rows and spells into roll plans, once.
    /// </summary>
    public static class RollPlanConversion
    {
        public static void EnsureAll(GameAccountantDbContext db)
        {
            // IgnoreQueryFilters lifts the context's global filters, so the DeletedUtc check alone
            // decides which characters are converted.
            foreach (var character in db.Characters.IgnoreQueryFilters().Where(c => c.DeletedUtc == null).ToList())
            {
                // Labels must stay unique per character, so collect those already taken.
                var used = db.RollDefinitions.IgnoreQueryFilters()
                    .Where(d => d.CharacterId == character.Id)
                    .Select(d => d.Label)
                    .ToHashSet();

                // The same label set goes to both conversions, so a spell named like an action
                // gets a numbered suffix rather than a clash.
                ConvertActions(db, character, used);
                ConvertSpells(db, character, used);
                LinkSpellsToLibrary(db, character);
            }

            // A single save at the end means an exception part-way through persists nothing from
            // this run.
            db.SaveChanges();
        }

        private static void ConvertActions(GameAccountantDbContext db, Character character, HashSet<string> used)
        {
            // Modifiers are loaded once per character, sorted by Order, and applied to every
            // attack action of that character.
            var modifiers = db.DamageModifiers
                .Where(m => m.CharacterId == character.Id)
                .OrderBy(m => m.Order)
                .ToList();

            foreach (var action in db.CharacterActions
                .Where(a => a.CharacterId == character.Id)
                .OrderBy(a => a.ActionSlot)
                .ToList())
            {
                // An action that already has a plan is left alone, which keeps repeated runs from
                // adding a second definition.
                if (action.RollDefinitionId.HasValue)
                {
                    continue;
                }

                // Any other kind yields no parts, and so does a Utility action whose to-hit bonus
                // is zero.
                List<RollPart> parts = action.Kind switch
                {
                    "Attack" => AttackParts(db, action, character, modifiers),
                    "Roll" => RolledParts(action),
                    "Utility" when action.ToHitBonus != 0 => [ContestParts(action)],
                    _ => [],
                };

                // An action with no parts keeps its kind and gets no definition, so a later run
                // examines it again.
                if (parts.Count == 0)
                {
                    continue;
                }

                // Restores is set only for actions of kind Roll.
                var definition = new RollDefinition
                {
                    Id = Guid.CreateVersion7(),
                    CharacterId = character.Id,
                    Label = UniqueLabel(used, action.Label),
                    Description = string.Empty,
                    Group = action.Group,
                    CounterLabel = action.CounterLabel,
                    Restores = action.Kind == "Roll",
                };

                Add(db, definition, parts);
                action.RollDefinitionId = definition.Id;
                action.Kind = "RollPlan";
            }
        }

        /// <summary>
        /// The attack part's bonus is ToHitBonus plus MagicBonus, for example 5 + 1 = 6. The weapon
        /// damage part gets AbilityBonus plus MagicBonus, for example 3 + 1 = 4, and doubles its
        /// dice on a critical.
        /// </summary>
        private static List<RollPart> AttackParts(GameAccountantDbContext db, CharacterAction action, Character character, List<DamageModifier> modifiers)
        {
            var parts = new List<RollPart>
            {
                Part("Attack", 10, action.Label, flatBonus: action.ToHitBonus + action.MagicBonus),
            };

            // With no weapon id, or no matching weapon row, dice is null, and only the attack part
            // is returned.
            var dice = action.WeaponId is null
                ? null
                : db.Weapons.FirstOrDefault(w => w.Id == action.WeaponId)?.DamageDice;

            if (string.IsNullOrWhiteSpace(dice))
            {
                return parts;
            }

            var weapon = Part("Damage", 20, "Base", dice);
            weapon.FlatBonus = action.AbilityBonus + action.MagicBonus;
            weapon.AppliesWhen = "OnHit";
            weapon.CritRule = "DoubleDice";
            parts.Add(weapon);

            // Modifier parts start at order 30, after the attack at 10 and the weapon damage at
            // 20. The step of 10 applies only to parts actually added: with three modifiers where
            // the second returns null, the orders are 30 and 40.
            var order = 30;
            foreach (var modifier in modifiers)
            {
                var converted = Converted(modifier, order);
                if (converted is null)
                {
                    continue;
                }

                parts.Add(converted);
                order += 10;
            }

            return parts;
        }

        /// <summary>
        /// Turns a damage modifier into a part rolled with the hit. Scaled dice the engine cannot
        /// reproduce become inert notes rather than guesses.
        /// </summary>
        private static RollPart? Converted(DamageModifier modifier, int order)
        {
            if (modifier.Kind == "ScaleDice" && modifier.TriggerOnCritical)
            {
                return null; // Already consumed when the weapon's dice were doubled.
            }

            if (modifier.Kind == "Wrap")
            {
                var wrap = Part("Wrap", order, modifier.Label, Template(modifier.Expression));
                wrap.AppliesWhen = "OnHit";
                wrap.TriggerConditionName = modifier.TriggerConditionName;
                return wrap;
            }

            // A ScaleDice modifier that does not trigger on a critical becomes an Effect note
            // carrying its label and expression, and it applies always rather than on hit.
            if (modifier.Kind == "ScaleDice")
            {
                var note = Note(order, $"{modifier.Label}: \"{modifier.Expression}\" could not be converted and is not rolled. Rebuild it in the roll designer.");
                note.TriggerConditionName = modifier.TriggerConditionName;
                note.AppliesWhen = "Always";
                return note;
            }

            // Every other kind becomes a damage part that applies on hit.
            var single = Part("Damage", order, modifier.Label);
            single.AppliesWhen = "OnHit";
            single.TriggerConditionName = modifier.TriggerConditionName;

            // An integer expression such as "3" or "-2" becomes a flat bonus with an empty
            // expression. Anything else, such as "1d6", is kept as dice.
            if (int.TryParse(modifier.Expression, NumberStyles.Integer, CultureInfo.InvariantCulture, out var flat))
            {
                single.FlatBonus = flat;
            }
            else
            {
                single.Expression = modifier.Expression;
            }

            // Without a critical expression the part keeps CritRule "None" from Part.
            if (!string.IsNullOrWhiteSpace(modifier.CriticalExpression))
            {
                // The difference, not the whole sum, or the critical would roll the modifier twice.
                single.CritRule = "Extra";
                single.CriticalExpression = Difference(modifier.Expression, modifier.CriticalExpression);
            }

            return single;
        }

        /// <summary>
        /// An invalid format string, such as a lone brace or an index above {0}, raises
        /// FormatException, and the expression is then returned unchanged.
        /// </summary>
        private static string Template(string expression)
        {
            try
            {
                // Formats the placeholder back into itself, which checks the template and resolves escaped braces.
                return string.Format(CultureInfo.InvariantCulture, expression, "{0}");
            }
            catch (FormatException)
            {
                return expression;
            }
        }

        /// <summary>
        /// How much more the critical rolls when only the dice count differs: "2d8" and "5d8"
        /// become "3d8".
        /// </summary>
        private static string Difference(string ordinary, string critical)
        {
            // If either string has no 'd', or starts with it as in "d8", the index is not above
            // zero and the critical is returned whole. The same happens when the die sides differ,
            // as with "2d8" and "4d6".
            var a = ordinary.IndexOf('d');
            var b = critical.IndexOf('d');

            if (a > 0 && b > 0
                && ordinary[(a + 1)..] == critical[(b + 1)..]
                && int.TryParse(ordinary[..a], NumberStyles.Integer, CultureInfo.InvariantCulture, out var small)
                && int.TryParse(critical[..b], NumberStyles.Integer, CultureInfo.InvariantCulture, out var large)
                && large > small)
            {
                return $"{large - small}d{ordinary[(a + 1)..]}";
            }

            return critical;
        }

        /// <summary>
        /// A free-form roll becomes a one-part plan, so it can still be thrown and its dice edited.
        /// </summary>
        private static List<RollPart> RolledParts(CharacterAction action)
        {
            // An empty roll expression returns no parts, so the action is skipped and left
            // unconverted.
            if (string.IsNullOrWhiteSpace(action.RollExpression))
            {
                return [];
            }

            return [Part("Damage", 10, action.Label, action.RollExpression)];
        }

        /// <summary>
        /// Unlike attacks, a contest part uses only ToHitBonus, without MagicBonus.
        /// </summary>
        private static RollPart ContestParts(CharacterAction action)
        {
            return Part("Attack", 10, action.Label, flatBonus: action.ToHitBonus);
        }

        private static void ConvertSpells(GameAccountantDbContext db, Character character, HashSet<string> used)
        {
            // Only known spells with no plan and a non-empty roll expression are selected. This
            // join does not ignore query filters on Spells, unlike the one in LinkSpellsToLibrary.
            var knownSpells = db.KnownSpells.Join(
                db.Spells,
                known => known.SpellId,
                spell => spell.Id,
                (known, spell) => new { known, spell })
                .Where(
                    a =>
                        a.known.CharacterId == character.Id
                        && a.known.RollDefinitionId == null
                        && a.known.RollExpression != null
                        && a.known.RollExpression != string.Empty)
                .Select(a => new { a.known, a.spell })
                .ToList();

            foreach (var row in knownSpells)
            {
                var definition = new RollDefinition
                {
                    Id = Guid.CreateVersion7(),
                    CharacterId = character.Id,
                    Label = UniqueLabel(used, row.spell.Name),
                    Description = row.spell.Summary,
                    Group = "Spell",
                };

                // Each spell plan has one damage part at order 10. The null-forgiving operator
                // relies on the filter above excluding null expressions.
                Add(db, definition, [Part("Damage", 10, row.spell.Name, row.known.RollExpression!)]);
                row.known.RollDefinitionId = definition.Id;
            }
        }

        /// <summary>
        /// Links known spells that still have no roll plan to the library.
        /// </summary>
        private static void LinkSpellsToLibrary(GameAccountantDbContext db, Character character)
        {
            // IgnoreQueryFilters on Spells lets known spells match spell rows that the global
            // filters would otherwise hide.
            var unlinked = db.KnownSpells
                .Join(db.Spells.IgnoreQueryFilters(), known => known.SpellId, spell => spell.Id, (known, spell) => new { known, spell })
                .Where(a => a.known.CharacterId == character.Id && a.known.RollDefinitionId == null)
                .Select(a => new { a.known, a.spell.Name })
                .ToList();

            foreach (var row in unlinked)
            {
                RollDefinitionCopy.LinkKnownSpellToLibrary(db, row.known, row.Name);
            }
        }

        /// <summary>
        /// Each part's RollDefinitionId is set to the new definition's Id before both are added to
        /// the context.
        /// </summary>
        private static void Add(GameAccountantDbContext db, RollDefinition definition, List<RollPart> parts)
        {
            db.RollDefinitions.Add(definition);
            foreach (var part in parts)
            {
                part.RollDefinitionId = definition.Id;
                db.RollParts.Add(part);
            }
        }

        /// <summary>
        /// Every part starts from these defaults; callers then change only the fields that differ,
        /// such as AppliesWhen or CritRule.
        /// </summary>
        private static RollPart Part(string kind, int order, string label, string expression = "", int flatBonus = 0)
        {
            return new RollPart
            {
                Id = Guid.CreateVersion7(),
                Order = order,
                Kind = kind,
                Label = label,
                Expression = expression,
                FlatBonus = flatBonus,
                AppliesWhen = "Always",
                RepeatMode = "Combined",
                CritRule = "None",
                SaveMode = "Impose",
                Repeat = 1,
            };
        }

        /// <summary>
        /// A note is an Effect part whose label holds the message, with an empty expression and a
        /// zero bonus.
        /// </summary>
        private static RollPart Note(int order, string text) => Part("Effect", order, text);

        /// <summary>
        /// HashSet.Add returns false for a label already present, so the loop tries numbered
        /// variants. With "Bite" and "Bite (2)" taken, it returns "Bite (3)". The chosen label is
        /// added to the set, so the next call also sees it as taken. The set uses the default
        /// string comparer, so labels that differ only in case count as different.
        /// </summary>
        private static string UniqueLabel(HashSet<string> used, string label)
        {
            var candidate = label;
            var n = 2;
            while (!used.Add(candidate))
            {
                candidate = $"{label} ({n++})";
            }

            return candidate;
        }
    }
}
