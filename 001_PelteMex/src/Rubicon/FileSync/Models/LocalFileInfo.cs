namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
///     Represents all the data used to represent a local file for synchronization.
/// </summary>
public record LocalFileInfo
{
    /// <summary>
    /// FileName, FilePath and RelativePath are all required, so the record cannot be built without
    /// them.
    /// </summary>
    public required string FileName { get; set; }
    public required string FilePath { get; set; }
    public required string RelativePath { get; set; }
    public DateTime LastModified { get; set; }
}
