namespace RenraTor.Desktop.Data.Entities;

/// <summary>
/// Common offline bookkeeping carried by synced mirror tables.
/// </summary>
public interface ISyncable
{
    /// <summary>
    /// A mirror row with IsPendingSync set holds local changes. IsDeletedLocally marks rows deleted
    /// here before the deletion has synced.
    /// </summary>
    long SyncVersion { get; set; }
    DateTimeOffset LocalUpdatedAtUtc { get; set; }
    bool IsPendingSync { get; set; }
    bool IsDeletedLocally { get; set; }
}
