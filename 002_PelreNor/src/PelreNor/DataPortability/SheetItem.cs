/*
 * Pairs one filled equipment row's name with its quantity.
 */
namespace PelreNor.DataPortability;

/// <summary>
/// Equipment() sets Quantity to 0 when the row's quantity field is blank or has no digits.
/// </summary>
public readonly record struct SheetItem(string Name, int Quantity);
