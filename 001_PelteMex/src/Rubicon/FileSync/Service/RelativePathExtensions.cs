using System;
using System.IO;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Shared path-prefix helpers for the online-visible world (relative, BMO-style paths).
/// </summary>
public static class RelativePathExtensions
{
    /// <summary>
    /// True when the path lies strictly under the given folder (case-insensitive;
    /// does not match the folder itself).
    /// </summary>
    public static bool IsUnder(this string relativePath, string folderRelativePath)
    {
        // The appended separator stops "Foo" from matching "FooBar/x". An empty folder never
        // matches, so the root does not contain every path.
        return !string.IsNullOrEmpty(folderRelativePath)
               && relativePath.StartsWith(
                   folderRelativePath + Path.DirectorySeparatorChar,
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replaces the <paramref name="fromFolderRelativePath"/> prefix of a path that
    /// <see cref="IsUnder"/> confirmed with <paramref name="toFolderRelativePath"/>.
    /// </summary>
    public static string Rebase(this string relativePath, string fromFolderRelativePath, string toFolderRelativePath)
    {
        // The "+ 1" skips the separator after the prefix. For example, "A/B/c" rebased from "A" to
        // "X" gives "X/B/c". This expects IsUnder to have been true.
        return Path.Combine(toFolderRelativePath, relativePath[(fromFolderRelativePath.Length + 1)..]);
    }
}
