using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace PelteMex.Rubicon.FileSync.Models;

/// <summary>
///     Describes a folder that was renamed locally.
///     The first item is the old folder path/name.
///     The second item is the new folder path/name.
/// </summary>
public readonly record struct FolderRename(string OldRelativePath, string NewRelativePath)
{
    /// <summary>
    ///     The old folder relative path
    /// </summary>
    public string OldRelativePath { get; init; } = OldRelativePath;

    /// <summary>
    ///     The new folder relative path
    /// </summary>
    public string NewRelativePath { get; init; } = NewRelativePath;
}
