/*
 * Splits content updating into four contracts: a service that checks for updates in the
 * background, lists pending ones and raises UpdatesStaged with package summaries; a preference
 * store with async get and set; an HTTP handler factory that signals settings changes; and an
 * applier for pending updates.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Common.NetStandard.Resources
{
  public interface IContentUpdateApplier
  {
    Task ApplyPendingAsync(CancellationToken cancellationToken = default);
  }

  public interface IContentUpdateHttpHandlerProvider
  {
    event Action SettingsChanged;
    HttpMessageHandler CreateHandler();
  }

  public interface IContentUpdatePreferenceStore
  {
    Task<ContentUpdatePreferences> GetAsync(CancellationToken cancellationToken = default);
    Task SetAsync(ContentUpdatePreferences preferences, CancellationToken cancellationToken = default);
  }

  public interface IContentUpdateService
  {
    event Action<IReadOnlyList<ContentUpdatePackageSummary>> UpdatesStaged;

    Task<IReadOnlyList<ContentUpdatePackageSummary>> GetPendingUpdatesAsync(CancellationToken cancellationToken = default);

    void CheckForUpdatesInBackground();
  }
}
