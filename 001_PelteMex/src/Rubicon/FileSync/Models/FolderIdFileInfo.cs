using System.Diagnostics.CodeAnalysis;

namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
///     Describes a deleted or restored folder with its ID, remote path, and local relative path.
/// </summary>
public record FolderIdFileInfo
{
    /// <summary>
    ///     The online file/folder ID.
    /// </summary>
    public required int FolderId { get; init; }

    /// <summary>
    ///     The online file path (prefixed with CoreProfile), used for the request.
    /// </summary>
    public required string FilePath { get; init; }

    /// <summary>
    /// The original file path from the tpw
    /// </summary>
    public required string FolderPath { get; init; }

    /// <summary>
    ///     The local file path with the CoreProfile removed.
    /// </summary>
    public required string RelativeFolderPath { get; init; }
}
