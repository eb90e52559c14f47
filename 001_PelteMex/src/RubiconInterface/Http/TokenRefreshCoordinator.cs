/*
 * Coordinates access token refreshes across concurrent callers. A caller records CurrentVersion
 * and, on failure, passes it to RefreshAsync. RefreshAsync waits for any running refresh;
 * otherwise it tries to start one through the store's gate and runs the callback with a timeout.
 */
using PelteMex.Rubicon.Infrastructure;
using Microsoft.Extensions.Logging;

namespace RubiconInterface.Http;

internal sealed class TokenRefreshCoordinator(
    RubiconNetworkSettingsStore store,
    ITokenRefreshCallback callback,
    ILogger logger)
{
    public long CurrentVersion => store.RefreshGate.Version;

    public async Task<string> RefreshAsync(long observedVersion)
    {
        if (await store.WaitForOngoingRefresh().ConfigureAwait(false))
        {
            logger.LogDebug("Access token refreshed by earlier call.");
            return store.AccessToken;
        }

        // A null attempt means this call did not get the gate, so the token is fetched through
        // GetAccessToken instead of running the callback.
        IDisposable? attempt = store.RefreshGate.TryBegin(observedVersion);
        try
        {
            if (attempt is null)
            {
                logger.LogDebug("Access token refresh requested by concurrent call.");
                return await store.GetAccessToken().ConfigureAwait(false);
            }

            try
            {
                // A timeout is logged and the current token returned; any other callback failure
                // propagates after the attempt is disposed.
                await callback.Run()
                    .WaitAsync(store.TokenRefreshTimeout)
                    .ConfigureAwait(false);
                logger.LogDebug("Token refresh callback completed.");
            }
            catch (TimeoutException)
            {
                logger.LogWarning("Token refresh callback did not complete within {TimeoutMs} ms.", store.TokenRefreshTimeout.TotalMilliseconds);
            }

            return store.AccessToken;
        }
        finally
        {
            attempt?.Dispose();
        }
    }
}
