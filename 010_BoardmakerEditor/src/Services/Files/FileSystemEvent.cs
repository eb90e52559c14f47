namespace Boardmaker.Editor.Services.Files
{
    /// <summary>
    /// Represents a file system event that occurred in device.
    /// </summary>
    public class FileSystemEvent
    {
        /// <summary>
        /// Gets or sets type of file event.
        /// </summary>
        public FileSystemEventType Type { get; set; }

        /// <summary>
        /// Gets or sets path of file associated with this event.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Gets or sets last modifed date of file.
        /// </summary>
        public DateTime? LastModified { get; set; }
    }
}
