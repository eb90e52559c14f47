namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// A reprisentation of one file rename.
/// </summary>
public record RenameFileData
{
    /// <summary>
    /// Both paths are required, so a rename record always has its source and its destination.
    /// </summary>
    public required string OldFilePath { get; set; }
    public required string NewFilePath { get; set; }
}
