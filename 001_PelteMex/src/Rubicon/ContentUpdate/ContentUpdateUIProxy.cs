/*
 * Thin adapter, marked RubiconObjectProxyable, that gives the UI the pending content update
 * summaries and the update preferences. Each call is forwarded to the service or the preference
 * store with CancellationToken.None, so a request can't be cancelled once started.
 */
using Common.NetStandard.Resources;
using PelteMex.Rubicon.Rubicon;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.ContentUpdate;

[RubiconObjectProxyable]
public sealed class ContentUpdateUIProxy
{
    private IContentUpdateService _service;
    private IContentUpdatePreferenceStore _preferenceStore;

    public ContentUpdateUIProxy(IContentUpdateService contentUpdateService, IContentUpdatePreferenceStore preferenceStore)
    {
        _service = contentUpdateService;
        _preferenceStore = preferenceStore;
    }

    public Task<IReadOnlyList<ContentUpdatePackageSummary>> GetPendingUpdates()
    {
        return _service.GetPendingUpdatesAsync(CancellationToken.None);
    }

    public Task<ContentUpdatePreferences> GetContentUpdatePreferences()
    {
        return _preferenceStore.GetAsync(CancellationToken.None);
    }

    public Task SetContentUpdatePreferences(ContentUpdatePreferences preferences)
    {
        return _preferenceStore.SetAsync(preferences, CancellationToken.None);
    }
}
