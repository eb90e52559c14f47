/*
 * Builds and hands off support packages. A content snapshot and device metadata are gathered, a
 * builder zips the configured log and data folders into a temp file, and the injected exporter
 * delivers it. Callers first call CreateSupportPackage, then pass the returned temp path to
 * SaveSupportPackage or DiscardSupportPackage. Both of those re-check that the path is a support
 * package inside the temp folder before touching it. After a successful save the temp file is
 * deleted; after a cancelled save it is kept so the caller can discard it.
 */
using System.Runtime.InteropServices;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Diagnostics.SupportPackage;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Common.NetStandard.Resources;

namespace Boardmaker.AppHostServices.Diagnostics;

public class DiagnosticsService
{
    private readonly IPathConfig _pathConfig;
    private readonly ISupportPackageExporter _exporter;
    private readonly IContentDiagnosticsProvider _contentDiagnosticsProvider;
    private readonly ILogger<DiagnosticsService> _logger;

    public DiagnosticsService(
        IPathConfig pathConfig,
        ISupportPackageExporter exporter,
        IContentDiagnosticsProvider contentDiagnosticsProvider,
        ILogger<DiagnosticsService> logger)
    {
        _pathConfig = pathConfig;
        _exporter = exporter;
        _contentDiagnosticsProvider = contentDiagnosticsProvider;
        _logger = logger;
    }

    public SupportPackageSaveTarget GetSaveTarget()
    {
        return _exporter.GetSaveTarget();
    }

    /// <summary>
    /// The snapshot is awaited before the builder is created because its mapped content is a
    /// constructor argument. Build is synchronous, so Task.Run moves it off the calling thread.
    /// Neither step can be cancelled, since both receive CancellationToken.None.
    /// </summary>
    public async Task<SupportPackageResult> CreateSupportPackage()
    {
        var contentSnapshot = await _contentDiagnosticsProvider.GetSnapshotAsync(CancellationToken.None);
        var builder = new SupportPackageBuilder(_pathConfig.LogsPath, _pathConfig.SharedDataPath,
            _pathConfig.StorageFolderPath, _pathConfig.TempDataPath, GetMetadata(), MapContent(contentSnapshot));
        var result = await Task.Run(() => builder.Build(CancellationToken.None));
        _logger.LogInformation(
            "Support package created: {FileName} ({SizeBytes} bytes, {IncludedCount} files, {SkippedCount} skipped).",
            result.FileName, result.SizeBytes, result.IncludedFiles.Count, result.SkippedFiles.Count);
        return result;
    }

    /// <summary>
    /// A null from the exporter means nothing was saved; for the dialog exporter, that means the
    /// user cancelled. The temp package is then left in place and null is returned, so the caller
    /// can still discard it.
    /// </summary>
    public async Task<string?> SaveSupportPackage(string packagePath)
    {
        EnsurePackagePath(packagePath);
        var exportedPath = await _exporter.Export(packagePath, Path.GetFileName(packagePath));
        if (exportedPath == null)
        {
            return null;
        }

        try
        {
            // Export succeeded; the temp package is no longer needed. A failure to
            // delete leaves an extra file but must not fail the export.
            File.Delete(packagePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not delete the temp support package after export.");
        }

        _logger.LogDebug("Support package saved to its destination.");
        return exportedPath;
    }

    /// <summary>
    /// Deletion happens synchronously and the returned task is already complete. A valid path whose
    /// file no longer exists is a silent no-op, so discarding twice is harmless.
    /// </summary>
    public Task DiscardSupportPackage(string packagePath)
    {
        EnsurePackagePath(packagePath);
        if (File.Exists(packagePath))
        {
            File.Delete(packagePath);
            _logger.LogDebug("Support package discarded.");
        }
        return Task.CompletedTask;
    }

    // Resolves both paths to absolute form first so a relative path cannot smuggle
    // in `..` traversal, then requires the resolved file to be a Boardmaker support
    // package inside the app's temp folder.
    private void EnsurePackagePath(string packagePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);

        var fullFilePath = Path.GetFullPath(packagePath);
        // Trimming and then re-appending one separator makes the prefix end in exactly one
        // separator. For a temp root of /data/tmp, a file in /data/tmp2 fails the check, while a
        // file in /data/tmp or any subfolder of it passes.
        var fullTempRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_pathConfig.TempDataPath)) + Path.DirectorySeparatorChar;
        var fileName = Path.GetFileName(fullFilePath);

        // The folder and extension checks ignore case, but the name prefix does not:
        // Boardmaker-Support-1.ZIP passes, while boardmaker-support-1.zip throws.
        if (!fullFilePath.StartsWith(fullTempRoot, StringComparison.OrdinalIgnoreCase)
            || !fileName.StartsWith("Boardmaker-Support-", StringComparison.Ordinal)
            || !fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Not a support package temp file.", nameof(packagePath));
        }
    }

    /// <summary>
    /// The values are read fresh on each call, so they describe the device at the moment the
    /// package is built.
    /// </summary>
    private static SupportPackageMetadata GetMetadata()
    {
        return new SupportPackageMetadata
        {
            ProductName = AppInfo.Current.Name,
            ProductVersion = AppInfo.Current.VersionString,
            BuildNumber = AppInfo.Current.BuildString,
            Platform = DeviceInfo.Current.Platform.ToString(),
            OsVersion = DeviceInfo.Current.VersionString,
            Architecture = RuntimeInformation.OSArchitecture.ToString(),
            DeviceModel = DeviceInfo.Current.Model,
            TotalMemoryBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes
        };
    }

    /// <summary>
    /// Copies each package entry field by field into a new array, keeping the snapshot's order.
    /// </summary>
    private static SupportPackageContent MapContent(ContentDiagnosticsSnapshot snapshot)
    {
        return new SupportPackageContent
        {
            BundledBaselineVersion = snapshot.BundledBaselineVersion,
            StateBaselineVersion = snapshot.StateBaselineVersion,
            Packages = snapshot.Packages.Select(package => new SupportPackageContentPackage
            {
                Id = package.Id,
                Kind = package.Kind,
                Revision = package.Revision,
                Version = package.Version
            }).ToArray()
        };
    }
}
