using PelreNor.Entities;

namespace PelreNor.Rolling;

/// <summary>
/// One thing occupying an action slot, already narrowed to what that kind of
/// entry needs to be acted on or replayed: a caller checks <see cref="Kind"/>
/// and takes the field that goes with it, rather than narrowing an entity twice.
/// </summary>
public readonly record struct SheetEntry(string Label, string Group, string Kind, int ActionSlot,
    CharacterAction? Action = null, Spell? Spell = null);
