using System.Diagnostics;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// Opens a folder in the system file manager.
/// </summary>
[RubiconObjectProxyable]
public class FolderLauncherService
{
    private readonly ILogger<FolderLauncherService> _logger;

    public FolderLauncherService(ILogger<FolderLauncherService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Opens the folder in the system file manager. Never throws to the caller;
    /// a missing or malformed path is recorded and ignored instead.
    /// </summary>
    public void OpenFolder(string folderPath)
    {
        // Relative paths are rejected so the folder opened never depends on the process's current
        // directory.
        if (string.IsNullOrWhiteSpace(folderPath)
            || folderPath.Contains('\0')
            || !Path.IsPathFullyQualified(folderPath))
        {
            _logger.LogWarning("Rejected folder path that is not fully qualified");
            return;
        }

        var fullPath = Path.GetFullPath(folderPath);
        if (!Directory.Exists(fullPath))
        {
            _logger.LogWarning("Folder to open does not exist");
            return;
        }

        try
        {
            OpenInFileManager(fullPath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not open folder in the file manager");
        }
    }

    /// <summary>
    /// Hands the folder to explorer.exe. The folder is passed as an argument the
    /// process receives directly (never through a shell), and a folder is never
    /// treated as a program to run.
    /// </summary>
    private void OpenInFileManager(string folderPath)
    {
        var startInfo = new ProcessStartInfo("explorer.exe");
        startInfo.ArgumentList.Add(folderPath);
        // Without the shell the path reaches explorer.exe as one argument, with no shell parsing
        // of its contents.
        startInfo.UseShellExecute = false;

        // Disposing the handle does not close the explorer window.
        using var explorer = Process.Start(startInfo);
    }
}
