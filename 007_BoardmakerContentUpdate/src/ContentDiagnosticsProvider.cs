using Common.NetStandard.Resources;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// The bundled archive version, the baseline of the installed state and the installed packages, for the
/// support package.
/// </summary>
internal sealed class ContentDiagnosticsProvider : IContentDiagnosticsProvider
{
    private readonly ContentUpdatePaths _paths;

    public ContentDiagnosticsProvider(ContentUpdatePaths paths)
    {
        _paths = paths;
    }

    public Task<ContentDiagnosticsSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        var state = ContentUpdateFiles.Read<ContentUpdateState>(_paths.StatePath);
        return Task.FromResult(new ContentDiagnosticsSnapshot
        {
            BundledBaselineVersion = File.Exists(_paths.BundledVersionPath) ? File.ReadAllText(_paths.BundledVersionPath).Trim() : null,
            StateBaselineVersion = state.BaselineVersion,
            // The installed entries keep no kind.
            Packages = state.InstalledPackages
                .Select(entry => new ContentUpdatePackageSummary { Id = entry.Key, Revision = entry.Value.Revision, Version = entry.Value.Version })
                .ToArray(),
        });
    }
}
