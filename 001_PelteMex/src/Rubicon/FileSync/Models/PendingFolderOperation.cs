namespace PelteMex.Rubicon.FileSync.Models;
/// <summary>
/// A pending data operation to apply to a folder at next save.
/// </summary>
public record PendingFolderOperation
{
    /// <summary>
    /// Only FolderId and Kind are required, and the other fields may be null, because each Kind
    /// uses just some of them.
    /// </summary>
    public required int FolderId { get; set; }
    public required PendingFolderOperationKind Kind { get; set; }
    public string? NewName { get; set; }
    public int? TargetParentId { get; set; }
    /// <summary>
    /// The relative path of the online folder, so that the folder can be located in case the online id changed.
    /// This is relevant for merges, because they result in deleting FolderId's folder.
    /// </summary>
    public string? TargetRelativePath { get; set; }
    /// <summary>
    /// MergeTargetId stays null unless the operation is a merge.
    /// </summary>
    public int? MergeTargetId { get; set; }
}
