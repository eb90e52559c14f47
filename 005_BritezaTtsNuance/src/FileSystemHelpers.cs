using System;
using System.IO;

namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// Helpers here report failure through their return value instead of throwing, so cleanup of
    /// temporary files never interrupts synthesis.
    /// </summary>
    internal static class FileSystemHelpers
    {
        /// <summary>
        /// Delete a file (if it exists).
        /// </summary>
        /// <param name="fileLocation">The full path of the file that should be deleted.</param>
        /// <returns>True if successful or the file doesn't exist, false if there was an error.</returns>
        public static bool DeleteFile(string fileLocation)
        {
            // A missing file counts as success, so deleting the same path twice returns true both
            // times.
            if (!File.Exists(fileLocation))
            {
                return true;
            }

            // Only file-system and argument exceptions are caught; any other exception still
            // propagates to the caller.
            try
            {
                File.Delete(fileLocation);
            }
            catch (Exception e) when (e is ArgumentException || e is ArgumentNullException || e is DirectoryNotFoundException
                                || e is IOException || e is NotSupportedException || e is PathTooLongException || e is UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if an existing directory is empty of files and remove all traces of it, if so.
        /// <para>
        /// Note that "removing all traces" means that directories in the tree that are empty of files
        /// will be removed (recursively) up to, but NOT including, the rootPath. The recursion stops
        /// at the first directory that still contains files.
        /// </para>
        /// </summary>
        /// <param name="directoryPath">The path to the directory which may be empty.</param>
        /// <param name="rootPath">The top level path in the tree where all traces should be removed up to.</param>
        /// <returns>True if the tree was removed up to the root path, false if the directory doesn't exist, still contains files or there was an error.</returns>
        public static bool DeleteEmptyDirectoryTree(string directoryPath, string rootPath)
        {
            // Trim slashes as this will invalidate equality tests
            char[] trimChars = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Trailing separators are removed so that a path and its root compare equal whether or
            // not either ends in a slash.
            directoryPath = directoryPath.TrimEnd(trimChars);
            rootPath = rootPath.TrimEnd(trimChars);

            // A directory that is already gone stops the climb and reports false rather than
            // walking up further.
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            // Don't actually delete the root path
            if (directoryPath.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                // Reaching the root ends the recursion with success and leaves the root itself in
                // place.
                return true;
            }

            // If not empty don't continue to recurse the delete
            if (Directory.GetFiles(directoryPath).Length != 0)
            {
                // Only files are checked here; a folder holding just subfolders passes, and the
                // delete below then fails on it and returns false.
                return false;
            }

            try
            {
                // Remove the directory (which should be empty)
                Directory.Delete(directoryPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException
                                || e is ArgumentNullException || e is PathTooLongException || e is DirectoryNotFoundException)
            {
                return false;
            }

            // And recurse
            return DeleteEmptyDirectoryTree(Directory.GetParent(directoryPath).FullName, rootPath);
        }
    }
}
