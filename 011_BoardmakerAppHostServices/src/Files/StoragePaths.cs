using System.IO;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// Path comparison for shared storage locations: Windows, macOS and Mac
/// Catalyst compare case-insensitively; every other platform uses ordinal.
/// </summary>
internal static class StoragePaths
{
    /// <summary>
    /// This returns a new comparer on each access. Gates captures it once, at static
    /// initialization.
    /// </summary>
    public static StringComparer Comparer =>
        OperatingSystem.IsWindows()
        || OperatingSystem.IsMacOS()
        || OperatingSystem.IsMacCatalyst()
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;

    /// <summary>
    /// Both paths are made full and trimmed, so relative and trailing-slash forms of one folder
    /// compare equal.
    /// </summary>
    public static bool AreEqual(string a, string b) =>
        Comparer.Equals(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(a)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(b)));
}
