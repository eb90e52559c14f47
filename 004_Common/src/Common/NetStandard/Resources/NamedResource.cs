using System.IO;

namespace Common.NetStandard.Resources;

/// <summary>
/// NamedResource is a record of the path to a resource file and the file name.
/// </summary>
public record NamedResource(string ResourcePath)
{
    /// <summary>
    /// Only the last path segment is returned, so "img/icons/save.png" gives "save.png".
    /// </summary>
    public string FileName => Path.GetFileName(ResourcePath);
    public string ResourcePath { get; } = ResourcePath;
}
