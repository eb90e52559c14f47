namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// A reprisentation of one file synchronization endpoint as stored in the system state file, used
/// to track status between sessions and after moves.
/// </summary>
public record SynchronizationItemState
{
    /// <summary>
    /// The ID of the online file entry.
    /// </summary>
    /// <remarks>
    /// This may be null if there is no existing DB entry for the item (e.g. new file).
    /// </remarks>
    public int? ActivityId { get; set; }

    /// <summary>
    /// The relative path of the item for identification purposes.
    /// </summary>
    public required string RelativePath { get; set; }

    /// <summary>
    /// The stored last modified time of the file on the device taken from the sync data. This should not 
    /// be modified to the actual last modified time since it serves the purpose of a baseline reference
    /// to determine if a difference is a user change or a synchronization change. If the time changed outside
    /// of the synchronization process, it is a user change.
    /// </summary>
    public required DateTime SyncLocalLastUpdated { get; set; }

    /// <summary>
    /// The stored online last modified time at last sync. It is used to determine if an online item has
    /// changed since the last sync which could indicate changes used by other devices.
    /// </summary>
    public required DateTime SyncOnlineLastUpdated { get; set; }

    /// <summary>
    /// The stored sync contentrevision for the item. This is used to determine if the a change to a data file that
    /// failed to properly update the last modified timestamp occured. It is also used to determine if a file has been
    /// changed outside of the sync system.
    /// </summary>
    public required string SyncContentRevision { get; set; }

    /// <summary>
    /// The expected contentrevision of the data file - either the previous revision we uploaded/downloaded,
    /// or the initial revision of a file with no known parent. This means this is null for locally created files
    /// which don't have a parent revision.
    /// </summary>
    public required string? ExpectedContentRevision { get; set; }

    /// <summary>
    /// The current synchronization status of the item.
    /// </summary>
    public required SynchronizationStatus SyncStatus { get; set; }

    /// <summary>
    /// The ID of the upload associated with this item, if any.
    /// </summary>
    public string? UploadFileId { get; set; }

    /// <summary>
    /// A field used to list the new target relative path of this item if it is currently being moved or renamed
    /// as a result of a conflict, folder move, etc.
    /// </summary>
    public string? PendingTargetRelativePath { get; set; }
}
