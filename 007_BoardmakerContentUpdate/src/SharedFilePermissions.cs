/*
 * Creates content-update folders and widens the access on folders and files so that other local
 * users can read and write them. On Windows it adds to the existing ACL a rule that grants the
 * built-in Users group Modify rights. On other systems it sets the Unix mode bits outright. Only
 * I/O, access and invalid-operation errors are caught and logged; other exceptions still reach the
 * caller.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// Opens content-update folders and files to every user of the machine, so that an instance run by
/// another user can take the same lock. A failure to widen access is logged, not thrown: the caller
/// still works for the current user.
/// </summary>
internal static class SharedFilePermissions
{
    /// <summary>
    /// Mode 0777. On a directory the execute bit lets users enter it and reach its entries.
    /// </summary>
    private const UnixFileMode SharedDirectoryMode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute
        | UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.GroupExecute
        | UnixFileMode.OtherRead | UnixFileMode.OtherWrite | UnixFileMode.OtherExecute;

    /// <summary>
    /// Mode 0666: read and write for everyone, but no execute bits.
    /// </summary>
    private const UnixFileMode SharedFileMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
        | UnixFileMode.GroupRead | UnixFileMode.GroupWrite
        | UnixFileMode.OtherRead | UnixFileMode.OtherWrite;

    internal static void CreateSharedDirectory(string path, ILogger logger)
    {
        // Runs outside the try, so a failure to create the folder reaches the caller. For an
        // existing folder it returns that folder, and its access is widened again.
        var directory = Directory.CreateDirectory(path);
        try
        {
            if (OperatingSystem.IsWindows())
            {
                var security = directory.GetAccessControl();
                // With these inheritance flags, subfolders and files created inside later also get
                // the Users rule.
                security.AddAccessRule(UsersModifyRule(InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit));
                directory.SetAccessControl(security);
            }
            else
            {
                // Replaces the whole mode rather than adding bits to it.
                File.SetUnixFileMode(path, SharedDirectoryMode);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            logger.LogWarning(exception, "Could not share the folder '{Path}' with all users.", path);
        }
    }

    internal static void MakeSharedFileWritable(string path, ILogger logger)
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                var file = new FileInfo(path);
                var security = file.GetAccessControl();
                // A file has no children, so the rule does not need to be inherited.
                security.AddAccessRule(UsersModifyRule(InheritanceFlags.None));
                file.SetAccessControl(security);
            }
            else
            {
                File.SetUnixFileMode(path, SharedFileMode);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            logger.LogWarning(exception, "Could not make the file '{Path}' writable for all users.", path);
        }
    }

    /// <summary>
    /// Both callers reach this only inside their OperatingSystem.IsWindows branch.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static FileSystemAccessRule UsersModifyRule(InheritanceFlags inheritance) =>
        new(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
            FileSystemRights.Modify, inheritance, PropagationFlags.None, AccessControlType.Allow);
}
