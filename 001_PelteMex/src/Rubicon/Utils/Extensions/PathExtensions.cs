/*
 * Makes a path relative to a parent, but only when the path contains the parent's text.
 */
namespace PelteMex.Rubicon.Utils.Extensions;

public static class PathExtensions
{
    public static string GetRelativePath(this string path, string parentPath)
    {
        // Contains is a substring test, not a prefix test.
        if(!path.Contains(parentPath))
            return path;

        return Path.GetRelativePath(parentPath, path);
    }
}
