namespace PelreNor.Entities;

/// <summary>
/// Every entity the app saves implements this, so that changes can be found and
/// exported for sync.
/// </summary>
public interface ISyncable
{
    /// <summary>
    /// Update this on every save, or the change may never be found for export.
    /// </summary>
    DateTime UpdatedUtc { get; set; }
    Guid OriginNodeId { get; set; }
    DateTime? DeletedUtc { get; set; }
}
