using Common.NetStandard.Resources;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Security.Cryptography;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// Reads the manifest, compares it with the installed state, and downloads and verifies the packages that
/// changed into the updates folder, where they wait for the next start (<see cref="ContentUpdateApplier"/>).
/// </summary>
internal sealed class ContentUpdateService : IContentUpdateService
{
    private readonly ContentUpdatePaths _paths;
    private readonly ContentUpdateOptions _options;
    private readonly IContentUpdateHttpHandlerProvider _httpHandlerProvider;
    private readonly IContentUpdatePreferenceStore _preferenceStore;
    private readonly ILogger<ContentUpdateService> _logger;

    public ContentUpdateService(ContentUpdatePaths paths, ContentUpdateOptions options,
        IContentUpdateHttpHandlerProvider httpHandlerProvider, IContentUpdatePreferenceStore preferenceStore,
        ILogger<ContentUpdateService> logger)
    {
        _paths = paths;
        _options = options;
        _httpHandlerProvider = httpHandlerProvider;
        _preferenceStore = preferenceStore;
        _logger = logger;
    }

    public event Action<IReadOnlyList<ContentUpdatePackageSummary>>? UpdatesStaged;

    public Task<IReadOnlyList<ContentUpdatePackageSummary>> GetPendingUpdatesAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<ContentUpdatePackageSummary>>(
            ContentUpdateFiles.Read<PendingContentUpdates>(_paths.PendingPath).Packages.Select(ContentUpdateFiles.ToSummary).ToArray());

    public void CheckForUpdatesInBackground()
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await CheckForUpdatesAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "The content-update check failed; it runs again at the next start.");
            }
        });
    }

    internal async Task CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        if (!(await _preferenceStore.GetAsync(cancellationToken).ConfigureAwait(false)).AutomaticDownloadsEnabled)
        {
            _logger.LogInformation("Automatic content downloads are turned off.");
            return;
        }

        // A handler per check, so a check made after a proxy or certificate setting changed uses the new one.
        using var http = new HttpClient(_httpHandlerProvider.CreateHandler());
        var manifest = await http.GetFromJsonAsync<ContentManifest>(_options.ManifestUri, cancellationToken).ConfigureAwait(false)
                       ?? new ContentManifest();

        var staged = new List<ContentPackage>();
        using (var held = ContentUpdateLock.TryAcquire(_paths.LockPath, _logger, isShared: true))
        {
            if (held is null)
            {
                return;
            }

            var state = ContentUpdateFiles.Read<ContentUpdateState>(_paths.StatePath);
            var changed = manifest.Packages.Where(package => IsChanged(state, manifest, package)).ToList();
            foreach (var package in changed)
            {
                if (await DownloadAsync(http, package, cancellationToken).ConfigureAwait(false))
                {
                    staged.Add(package);
                }
            }

            if (changed.Count > 0)
            {
                // The pending list is replaced: what an older check staged and this manifest no longer
                // lists is not applied.
                ContentUpdateFiles.Write(_paths.PendingPath,
                    new PendingContentUpdates { BaseArchiveVersion = manifest.BaseArchiveVersion, Packages = staged });
            }

            state.LastSuccessfulCheckUtc = DateTimeOffset.UtcNow;
            ContentUpdateFiles.Write(_paths.StatePath, state);
        }

        // Raised after the lock is released, so a listener may apply at once.
        if (staged.Count > 0)
        {
            _logger.LogInformation("{Count} content update(s) staged for the next start.", staged.Count);
            UpdatesStaged?.Invoke(staged.Select(ContentUpdateFiles.ToSummary).ToArray());
        }
    }

    /// <summary>
    /// Installed packages belong to the baseline they were applied on, so all count as changed when the
    /// manifest is built on another one.
    /// </summary>
    private static bool IsChanged(ContentUpdateState state, ContentManifest manifest, ContentPackage package) =>
        state.BaselineVersion != manifest.BaseArchiveVersion
        || !state.InstalledPackages.TryGetValue(package.Id, out var installed)
        || installed.Revision != package.Revision
        || !string.Equals(installed.Sha256, package.Sha256, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns false, leaving no file, when the download's SHA-256 is not the manifest's.
    /// </summary>
    private async Task<bool> DownloadAsync(HttpClient http, ContentPackage package, CancellationToken cancellationToken)
    {
        var target = _paths.PackageFilePath(package);
        var partial = target + ".part";
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);

        using (var response = await http.GetAsync(PackageUri(package), HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
            await using var file = File.Create(partial);
            await response.Content.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
        }

        string sha256;
        await using (var file = File.OpenRead(partial))
        {
            sha256 = Convert.ToHexString(await SHA256.HashDataAsync(file, cancellationToken).ConfigureAwait(false));
        }

        if (!string.Equals(sha256, package.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(partial);
            _logger.LogWarning("Content package {Id} revision {Revision} was refused: its SHA-256 {Actual} is not the manifest's {Expected}.",
                package.Id, package.Revision, sha256, package.Sha256);
            return false;
        }

        File.Move(partial, target, overwrite: true);
        return true;
    }

    /// <summary>
    /// The manifest's address names the latest artifact of platform "content-manifest" on a channel; a
    /// package is the artifact of its version for its platform (its id when it names none) on its channel,
    /// at the same endpoint.
    /// </summary>
    private Uri PackageUri(ContentPackage package) => new(_options.ManifestUri,
        $"{Uri.EscapeDataString(package.Version)}?platform={Uri.EscapeDataString(package.Platform ?? package.Id)}&channel={Uri.EscapeDataString(package.Channel)}");
}
