using Common.NetStandard.Resources;

namespace Boardmaker.ContentUpdate;

/// <summary>
/// Keeps the user's content-update preferences in the preferences file; without one, the defaults.
/// </summary>
internal sealed class ContentUpdatePreferenceStore : IContentUpdatePreferenceStore
{
    private readonly ContentUpdatePaths _paths;

    public ContentUpdatePreferenceStore(ContentUpdatePaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// The file is read synchronously on the caller's thread, and the returned task is already
    /// complete.
    /// </summary>
    public Task<ContentUpdatePreferences> GetAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(ContentUpdateFiles.Read<ContentUpdatePreferences>(_paths.PreferencesFilePath));

    public Task SetAsync(ContentUpdatePreferences preferences, CancellationToken cancellationToken = default)
    {
        // The whole file is replaced with the given preferences.
        ContentUpdateFiles.Write(_paths.PreferencesFilePath, preferences);
        return Task.CompletedTask;
    }
}
