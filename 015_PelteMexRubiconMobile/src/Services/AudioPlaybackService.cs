/*
 * Forwards each audio playback request to the JS audioRequestHandler callback without waiting;
 * FireAndForget passes the logger along.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Mobile.Services;

public class AudioPlaybackService : IAudioPlaybackService
{
    private readonly ILogger<AudioPlaybackService> _logger;

    public AudioPlaybackService(ILogger<AudioPlaybackService> logger)
    {
        _logger = logger;
        _logger.LogDebug("AudioPlaybackService created with logger.");
    }
    public void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request)
    {
        JsCallbackContext
            .RunCallback<object>("audioRequestHandler", request)
            .FireAndForget(_logger);
    }
}
