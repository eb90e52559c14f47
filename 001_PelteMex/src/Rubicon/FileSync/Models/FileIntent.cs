using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
/// Defines an idempotent request for a file lifecycle change in an online Core profile.
/// </summary>
public record FileIntent
{
    /// <summary>
    /// The semantic operation the device wants online services to perform.
    /// </summary>
    required public FileIntentKind Kind { get; set; }

    /// <summary>
    /// File or folder display name for CreateFile, CreateFolder, and RenameExact.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Parent Communicate_Main folder for CreateFile and CreateFolder operations.
    /// </summary>
    public int? ParentFolderId { get; set; }

    /// <summary>
    /// Existing Communicate_Main folder for DeleteFolder and RenameCanonical operations.
    /// </summary>
    public int? FolderId { get; set; }

    /// <summary>
    /// Target folder for MoveExact operations.
    /// </summary>
    public int? TargetFolderId { get; set; }

    /// <summary>
    /// Local file activity ID used to reference a file created by a prior CreateFile intent.
    /// MVP 1 accepts this for future use but File_Main does not yet support durable local file IDs.
    /// </summary>
    public int? ActivityId { get; set; }

    /// <summary>
    /// Local file path from the saved tpw. Required for CreateFile.
    /// </summary>
    public string? LocalPath { get; set; }

    /// <summary>
    /// Expected Communicate_Main parent folder that must still own the activity.
    /// </summary>
    public int? ExpectedParentId { get; set; }

    /// <summary>
    /// Expected current content identity. MVP 1 may ignore this until File_Main supports durable content identity.
    /// </summary>
    public string? ExpectedContentRevision { get; set; }
}
