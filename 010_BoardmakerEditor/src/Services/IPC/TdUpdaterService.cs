/*
 * Decides by platform whether the editor talks to the updater at all, and gives the rest of the
 * app async requests that wait for registration before sending. When enabled (any OS but Android)
 * the constructor takes the shared PipeClient; SetupUpdatesChecker must then start its background
 * read loop, because that loop's handshake is what sets the client id the Send methods wait for.
 * Each Send method returns at once when disabled and otherwise waits for the id, then forwards to
 * the matching PipeClient request.
 */
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace Boardmaker.Editor.Services.IPC;

public sealed class TdUpdaterService : IDisposable
{
    public TdUpdaterService(ILogger<PipeClient> logger)
    {
        _logger = logger;
        IsEnabled = IsEnabledForDevice();
        // The client is the process-wide singleton, so disposing this service also disposes the
        // client any other holder shares.
        _pipeClient = IsEnabled ? PipeClient.CreatePipeClient(_logger) : null;

        _logger.LogDebug("TDUpdaterService started. IsEnabled=[{IsEnabled}].", IsEnabled);
    }

    private readonly ILogger<PipeClient> _logger;
    private PipeClient _pipeClient;
    private bool _disposed;
    private bool IsEnabled { get; }

    private async Task<string> GetClientIdUntilNotEmpty()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (!IsEnabled)
        {
            throw new InvalidOperationException("GetClientIdUntilNotEmpty method called while service is not enabled.");
        }

        if (_pipeClient == null)
        {
            throw new InvalidOperationException("Pipe client is not initialized.");
        }

        // Polls every 500 ms for up to 30 seconds, about 60 checks, and returns as soon as
        // RegistrationComplete has stored an id.
        var timeout = TimeSpan.FromSeconds(30);
        var startTime = DateTime.UtcNow;
        string clientId;
        do
        {
            clientId = _pipeClient?.GetClientId();
            if (clientId == null)
            {
                // Disposal during the wait also ends it, reported as a timeout; after 30 seconds
                // with no registration, the calling Send method fails with this exception.
                if (DateTime.UtcNow - startTime > timeout || _disposed)
                {
                    throw new TimeoutException(
                        $"Timed out waiting for client ID to be set.");
                }
                await Task.Delay(500).ConfigureAwait(false);
            }
        } while (clientId == null);

        return clientId;
    }

    public async Task SendRequestUpdateAvailable()
    {
        if (!IsEnabled) return;

        var clientId = await GetClientIdUntilNotEmpty().ConfigureAwait(false);
        await _pipeClient.RequestUpdateAvailable(clientId).ConfigureAwait(false);
    }

    public async Task SendRequestUpdateDownload()
    {
        if (!IsEnabled) return;

        var clientId = await GetClientIdUntilNotEmpty().ConfigureAwait(false);
        await _pipeClient.RequestUpdateDownload(clientId).ConfigureAwait(false);
    }

    public async Task SendRequestInstallLatestVersion()
    {
        if (!IsEnabled) return;

        var clientId = await GetClientIdUntilNotEmpty().ConfigureAwait(false);
        await _pipeClient.RequestInstallLatestVersion(clientId).ConfigureAwait(false);
    }

    public void SetupUpdatesChecker()
    {
        // Without this call no connection or registration happens, so every Send method would wait
        // out the full 30 seconds and throw.
        if (!IsEnabled || _pipeClient == null) return;

        // Long-lived loop: owns the pipe connection and auto-reconnects inside ReadMessages.
        Task.Run(_pipeClient.ReadMessages).FireAndForget(_logger);
    }

    private static bool IsEnabledForDevice()
    {
        // Hide the running editor version in the updater for Android as we do not yet have a way
        // to keep this in sync via the Android Workshop Updater.
        return !OperatingSystem.IsAndroid();
    }

    public void Dispose()
    {
        _disposed = true;
        // Disposing the shared client stops its read loop and clears the static instance and
        // JsInvoker.
        _pipeClient?.Dispose();
        _pipeClient = null;
    }
}
