namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// A reprisentation of one file synchronization endpoint.
/// </summary>
public record SynchronizationItem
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
    /// The full local path of the item, if it has one. Does not exist if the item only exists in the online DB.
    /// </summary>
    public string? LocalFilePath { get; set; }

    /// <summary>
    /// The last modified time of the file on the device.
    /// </summary>
    public DateTime LocalLastModified { get; set; }

    /// <summary>
    /// The contentrevision of the data file.
    /// </summary>
    public string? LocalContentRevision { get; set; }

    /// <summary>
    /// The last updated time of the online item.
    /// </summary>
    public DateTime OnlineLastModified { get; set; }

    /// <summary>
    /// The contentrevision of the online item, if there is one.
    /// </summary>
    public string? OnlineContentRevision { get; set; }

    /// <summary>
    /// The stored last modified time of the file on the device taken from the sync data. This should not 
    /// be modified to the actual last modified time since it serves the purpose of a baseline reference
    /// to determine if a difference is a user change or a synchronization change. If the time changed outside
    /// of the synchronization process, it is a user change.
    /// </summary>
    public DateTime SyncLocalLastModified { get; set; }

    /// <summary>
    /// The stored online last modified time at last sync. It is used to determine if an online item has
    /// changed since the last sync which could indicate changes used by other devices.
    /// </summary>
    public DateTime SyncOnlineLastModified { get; set; }

    /// <summary>
    /// The stored sync contentrevision for the item. This is used to determine if the a change to a data file that
    /// failed to properly update the last modified timestamp occured. It is also used to determine if a file has been
    /// changed outside of the sync system.
    /// </summary>
    public string? SyncContentRevision { get; set; }

    /// <summary>
    /// The expected contentrevision of the data file - either the previous revision we uploaded/downloaded,
    /// or the initial revision of a file with no known parent. This means this is null for locally created files
    /// which don't have a parent revision.
    /// </summary>
    public string? ExpectedContentRevision { get; set; }

    /// <summary>
    /// The current synchronization status of the item.
    /// </summary>
    public SynchronizationStatus SyncStatus { get; set; }

    /// <summary>
    /// A field used to list the new target relative path of this item if it is currently being moved or renamed
    /// as a result of a conflict, folder move, etc.
    /// </summary>
    public string? PendingTargetRelativePath { get; set; }

    /// <summary>
    /// The ID of the upload associated with this item, if any.
    /// </summary>
    public string? UploadFileId { get; set; }

    /// <summary>
    /// True to block creations or online renames from targeting this item's path due to it being renamed locally. This flag
    /// should be cleared once creations at the previous path are processed, meaning preparation for this item's rename is finished.
    /// </summary>
    /// <remarks>
    /// This conceptually guards the online creation queue which puts together all local creations/online renames into
    /// a single batch. It should be disregarded for local operations, which always happen one at a time and in a specific order.
    /// </remarks>
    public bool ResolutionInProgress { get; set; }

    /// <summary>
    /// True if a creation or online rename move targeted this item's path due to it being renamed locally,
    /// meaning the local rename has been delayed until after that operation to avoid conflicts.
    /// </summary>
    /// <remarks>
    /// It should be disregarded for local operations, which always happen one at a time and in a specific order.
    /// </remarks>
    public bool OnlinePathTaken { get; set; }
}
