/*
 * A labelled tally owned by a character, with a short label for compact display and the name of
 * the tab it appears on.
 */
namespace PelreNor.Entities;

public class Counter : ISyncable
{
    public Guid Id { get; set; }
    public Guid CharacterId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string ShortLabel { get; set; } = string.Empty;
    public int Count { get; set; }
    public string DisplayTab { get; set; } = string.Empty;
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
