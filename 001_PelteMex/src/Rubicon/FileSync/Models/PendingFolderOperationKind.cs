namespace PelteMex.Rubicon.FileSync.Models
{
    /// <summary>
    /// The kind of folder change held by a queued PendingFolderOperation.
    /// </summary>
    public enum PendingFolderOperationKind
    {
        /// <summary>
        /// Folder has been renamed, will need to find its new relative folder path.
        /// </summary>
        Rename,

        /// <summary>
        /// Folder has been deleted, will need to find its old relative folder path to delete the locally EMPTY folder. 
        /// </summary>
        Delete,

        /// <summary>
        /// Folder has been merged with another folder, will need to find and update all of its files with the new folder.
        /// </summary>
        Merge,

        /// <summary>
        /// Folder has been moved under another parent, possibly with a new name.
        /// </summary>
        Move
    }
}
