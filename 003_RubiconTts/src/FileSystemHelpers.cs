using System.IO;

namespace Rubicon.Tts
{
    public static class FileSystemHelpers
    {
        /// <summary>
        /// Deletes a file, should it exist, and handles exceptions within this method.
        /// </summary>
        public static bool DeleteFile(string fileLocation)
        {
            // A missing file counts as success, so callers can treat true as "the file is gone".
            if (!File.Exists(fileLocation))
            {
                return true;
            }

            // Only the listed exception types become false; any other type still propagates to the
            // caller.
            try
            {
                File.Delete(fileLocation);
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (System.NotSupportedException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Given a directory to delete (and any empty parent directories) and a root directory, this
        /// method attempts to delete directoryPath along with any parents that are considered empty
        /// and are above rootPath in the directory tree.  
        /// </summary>
        /// <returns>True if only empty directories are found as a result of the operation, false otherwise</returns>
        /// <param name="rootPath">
        /// The root directory; directories above this will *not* be deleted even if they are empty.
        /// </param>
        public static bool DeleteEmptyDirectoryTree(string directoryPath, string rootPath)
        {
            // Trailing separators are stripped so that "C:\a\" and "C:\a" compare equal against
            // the root and so that GetParent steps up a level rather than returning the same
            // folder.
            char[] trimChars =
            {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar,
            };

            directoryPath = directoryPath.TrimEnd(trimChars);
            rootPath = rootPath.TrimEnd(trimChars);

            // A missing directory returns false, which also ends the upward walk if a parent
            // vanishes mid-recursion.
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            // No point in trying to delete things above the root
            if (directoryPath.Equals(rootPath, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // If there are any files in the directory, abort; leave the directory alone
            if (Directory.GetFiles(directoryPath).Length > 0)
            {
                return false;
            }

            try
            {
                Directory.Delete(directoryPath);
            }
            catch (System.IO.PathTooLongException)
            {
                return false;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            // Each recursion moves one level up, e.g. C:\root\a\b deletes b, then a, then stops at
            // C:\root with true.
            string parentDirectory = System.IO.Directory.GetParent(directoryPath).FullName;
            return DeleteEmptyDirectoryTree(parentDirectory, rootPath);
        }
    }
}
