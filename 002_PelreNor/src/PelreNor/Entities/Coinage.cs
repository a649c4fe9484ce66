/*
 * A currency denomination with a label and an abbreviation, whose worth is stored as a whole
 * number of copper pieces.
 */
namespace PelreNor.Entities;

public class Coinage : ISyncable
{
    public Guid Id { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Abbreviation { get; set; } = string.Empty;
    public int CopperValue { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public Guid OriginNodeId { get; set; }
    public DateTime? DeletedUtc { get; set; }
}
