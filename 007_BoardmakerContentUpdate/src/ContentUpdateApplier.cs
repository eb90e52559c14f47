using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;
using System.IO.Compression;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// At start, extracts the staged packages into their content folders under the lock and records them as
/// installed. A package that fails stays pending, with those after it, for the next start.
/// </summary>
internal sealed class ContentUpdateApplier : IContentUpdateApplier
{
    private readonly ContentUpdatePaths _paths;
    private readonly ILogger<ContentUpdateApplier> _logger;

    public ContentUpdateApplier(ContentUpdatePaths paths, ILogger<ContentUpdateApplier> logger)
    {
        _paths = paths;
        _logger = logger;
    }

    public Task ApplyPendingAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => ApplyPending(cancellationToken), cancellationToken);

    private void ApplyPending(CancellationToken cancellationToken)
    {
        if (!File.Exists(_paths.PendingPath))
        {
            return;
        }

        using var held = ContentUpdateLock.TryAcquire(_paths.LockPath, _logger, isShared: true);
        if (held is null)
        {
            _logger.LogInformation("Pending content updates are left for the next start.");
            return;
        }

        var pending = ContentUpdateFiles.Read<PendingContentUpdates>(_paths.PendingPath);
        var state = ContentUpdateFiles.Read<ContentUpdateState>(_paths.StatePath);
        while (pending.Packages.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var package = pending.Packages[0];
            var file = _paths.PackageFilePath(package);
            ZipFile.ExtractToDirectory(file, _paths.TargetFolder(package.Kind), overwriteFiles: true);

            state.BaselineVersion = pending.BaseArchiveVersion;
            state.InstalledPackages[package.Id] = new InstalledContentPackage
            {
                Revision = package.Revision,
                Version = package.Version,
                Sha256 = package.Sha256,
            };
            pending.Packages = pending.Packages[1..];
            // Both files are written after each package, so a stop between packages repeats none.
            ContentUpdateFiles.Write(_paths.StatePath, state);
            ContentUpdateFiles.Write(_paths.PendingPath, pending);
            File.Delete(file);
            _logger.LogInformation("Content package {Id} revision {Revision} applied.", package.Id, package.Revision);
        }

        File.Delete(_paths.PendingPath);
    }
}
