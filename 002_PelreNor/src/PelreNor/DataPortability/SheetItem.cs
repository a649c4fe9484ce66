namespace PelreNor.DataPortability;

public readonly record struct SheetItem(string Name, int Quantity)
{
    public string Name { get; init; } = Name;

    public int Quantity { get; init; } = Quantity;
}
