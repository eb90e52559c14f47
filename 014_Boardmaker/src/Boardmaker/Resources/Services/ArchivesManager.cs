/*
 * Unpacks the app's packaged archives into a destination folder, and skips the work when the
 * stored version text still matches the packaged one and every target folder exists.
 * ExtractArchives first asks VersionComparer. It then deletes the old version file and the managed
 * folders, extracts all archives concurrently while reporting progress as a completed fraction,
 * and writes the version file last. A failed run never writes a new version file, so a later call
 * tries the extraction again. Every extraction failure reaches the caller as
 * AssetExtractionException.
 */
using System.Diagnostics;
using System.IO.Compression;
using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;

namespace Boardmaker.Resources.Services;

public sealed class ArchivesManager: IArchivesManager
{
    private readonly ILogger<ArchivesManager> _logger;
    private readonly IResourceProvider _resourcesProvider;
    private readonly bool _includeAuthoringArchives;

    public ArchivesManager(IResourceProvider archivesProvider, ILogger<ArchivesManager> logger, bool includeAuthoringArchives)
    {
        _logger = logger;
        _includeAuthoringArchives = includeAuthoringArchives;
        _resourcesProvider = archivesProvider;
    }

    public async Task ExtractArchives(string destinationRoot, IProgress<double> progress)
    {
        var startedAt = Stopwatch.GetTimestamp();
        var archives = ResourceRegistry.ArchivesToExtract(_includeAuthoringArchives);
        var versionFileManager = new VersionComparer(
            ResourceRegistry.VersionFile,
            destinationRoot,
            _resourcesProvider,
            _logger);

        var versionMatches = await versionFileManager.IsUpToDate();
        // Both checks are needed, because a matching version file alone would not notice a
        // destination folder that was deleted by hand.
        var archiveDestinationsExist = archives.All(item => Directory.Exists(Path.Combine(destinationRoot, item.DestinationFolder)));
        if (versionMatches && archiveDestinationsExist)
        {
            _logger.LogTrace("Archives at '{DestinationPath}' are up to date, skipping extraction.", destinationRoot);
            return;
        }

        if (versionMatches)
        {
            _logger.LogInformation("Archive version is current but an extracted folder is missing at '{DestinationPath}'; re-extracting archives.", destinationRoot);
        }

        Directory.CreateDirectory(destinationRoot);
        // If this delete succeeds, a crash partway through extraction leaves no version file that
        // could later pass IsUpToDate over half-written folders.
        versionFileManager.TryDeleteVersionFile();

        // Only delete folders we manage and hydrate ourselves. Templates is excluded as it is the
        // canonical location for user-created templates that must not be wiped.
        foreach (var folderName in ResourceRegistry.DestinationsSafeToDelete)
        {
            TryDeleteFolder(Path.Combine(destinationRoot, folderName));
        }

        // The extraction lambdas run concurrently, so this counter is shared through Interlocked.
        // With 5 archives, progress reports 0.2, 0.4 and so on up to 1.0, in completion order
        // rather than list order.
        var completed = 0;
        await Task.WhenAll(archives.Select(async item =>
        {
            var (archive, destinationFolder) = item;
            var destinationPath = Path.Combine(destinationRoot, destinationFolder);
            _logger.LogTrace("Extracting '{ArchiveName}' to '{DestinationPath}'.", archive.ResourcePath, destinationPath);

            await ExtractAsset(archive, destinationPath).ConfigureAwait(false);
            progress.Report((double)Interlocked.Increment(ref completed) / archives.Length);
        })).ConfigureAwait(false);

        // Reached only when every extraction succeeded, since Task.WhenAll rethrows a failure
        // before this line.
        await versionFileManager.Save();

        _logger.LogInformation("Archives extraction of {Count} files completed in {ElapsedSeconds:0.00} s.",
            archives.Length, Stopwatch.GetElapsedTime(startedAt).TotalSeconds);
    }

    /// <summary>
    /// Opens one archive stream from the resource provider and unzips it into destinationPath. Any
    /// failure is logged and rethrown as AssetExtractionException, and access-denied errors get a
    /// message of their own.
    /// </summary>
    private async Task ExtractAsset(NamedResource archive, string destinationPath)
    {
        try
        {
            using var content = await _resourcesProvider.GetResource(archive).ConfigureAwait(false);
            // overwriteFiles: true merges the archive into the destination rather than failing when files already exist.
            await ZipFile.ExtractToDirectoryAsync(content, destinationPath, true).ConfigureAwait(false);

            _logger.LogDebug("Successfully extracted '{ResourceName}' to '{Path}'. Provider=[{ProviderType}].",
                archive.ResourcePath, destinationPath, _resourcesProvider.GetType().Name);
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogError(ex, "Access denied when extracting '{ResourceName}' to '{Path}'.", archive.ResourcePath, destinationPath);
            throw new AssetExtractionException("Access denied when extracting library files. The application may need elevated permissions.", ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to extract {ResourceName} to {Path}", archive.ResourcePath, destinationPath);
            throw new AssetExtractionException("Could not extract library files.", ex);
        }
    }

    /// <summary>
    /// A failed delete is only logged, and extraction then goes ahead over whatever remains, with
    /// overwrite merging the new files on top.
    /// </summary>
    private void TryDeleteFolder(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                _logger.LogDebug("Deleting existing folder at '{Path}' before extraction.", path);
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to delete '{FolderName}' while extracting assets.", path);
        }
    }
}

/// <summary>
/// Thrown by ExtractAsset, carrying the underlying error as InnerException.
/// </summary>
public class AssetExtractionException : Exception
{
    public AssetExtractionException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
