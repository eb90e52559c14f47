using System;
using System.IO;
using ProjectSys;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Activities.Helpers;

public class ActivityCompactor : IActivityCompactor
{
    /// <summary>
    /// Both thresholds have to be exceeded before compaction happens. For example, 200 KB unused at
    /// 30% qualifies, but 200 KB at 20% does not.
    /// </summary>
    private const int PROJECT_FREESPACE_PERCENT_BEFORE_COMPACT = 25;
    private const int PROJECT_FREESPACE_BEFORE_COMPACT = 102400; // 100KB

    private readonly MpsManager _projectManager;
    private readonly ILogger<ActivityCompactor> _logger;

    public ActivityCompactor(MpsManager projectManager, ILogger<ActivityCompactor> logger)
    {
        _projectManager = projectManager;
        _logger = logger;
    }

    public bool ShouldCompact()
    {
        int unusedSpace = _projectManager.GetUnusedSpace();
        float unusedSpacePercent = _projectManager.GetUnusedPercent();
        return unusedSpace > PROJECT_FREESPACE_BEFORE_COMPACT && unusedSpacePercent > PROJECT_FREESPACE_PERCENT_BEFORE_COMPACT;
    }

    /// <summary>
    /// Backup and replace activity with a compacted version (removes unused space)
    /// </summary>
    public void CompactFile()
    {
        // The compacted copy is written to a random temp file, so the original stays untouched
        // until the swap.
        string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string filePath = _projectManager.FullPath;

        if (_projectManager.CompactFile(tempPath))
        {
            _projectManager.CloseFile(); //Must close file to allow write-access to modify file; the open activity keeps its records

            // The GUID keeps the backup name from clashing with an existing file.
            string backupFile = filePath + $"{Guid.NewGuid()}.bak"; // GUID added just to be safe
            try
            {
                //step 1. move original file to .bak file
                File.Move(filePath, backupFile);

                //step 2. move compacted file to original filename
                File.Move(tempPath, filePath);

                //step 3. compaction successful, remove .bak file
                File.Delete(backupFile);

                //step 4. re-open compacted file
                _projectManager.ReopenCompacted();
            }
            catch (Exception)
            {
                // The backup is restored only when it exists and nothing occupies the original
                // path, so a compacted file that was already moved into place is kept. The
                // exception is rethrown after that.
                TryMove(backupFile, filePath); //put .bak back to original project file
                throw;
            }
        }
    }

    private void TryMove(string sourceFileName, string destFileName)
    {
        try
        {
            if (File.Exists(sourceFileName) && !File.Exists(destFileName))
            {
                File.Move(sourceFileName, destFileName);
            }
        }
        catch (Exception ex)
        {
            // A failed restore is logged but not thrown, so the original exception from the swap
            // is the one that propagates.
            _logger.LogError(ex, "Failed to recover original file from backup {BackupFile}.", sourceFileName);
        }
    }
}
