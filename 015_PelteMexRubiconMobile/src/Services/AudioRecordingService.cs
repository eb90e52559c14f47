/*
 * Records audio by sending Start and Stop commands to the JS audioRecordingHandler callback and
 * blocking until it replies. Every failure is logged and turned into false or an empty byte array,
 * so callers never receive an exception from these methods.
 */
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Mobile.Services;

/**
 * A service used to record audio.
 */
public class AudioRecordingService : IAudioRecordingService
{
    private readonly ILogger<AudioRecordingService> _logger;

    public AudioRecordingService(ILogger<AudioRecordingService> logger)
    {
        _logger = logger;
    }

    /**
     * A command to start recording audio.
     */
    public bool StartAudioRecording()
    {
        try
        {
            // Task.Run starts the callback on the thread pool, not under the caller's
            // synchronization context; GetResult then blocks this thread until JavaScript replies.
            var result = Task.Run(() => JsCallbackContext
                .RunAsyncCallback("audioRecordingHandler", new { type = "Start" })).GetAwaiter().GetResult();
            // Only the exact reply "true" counts as started; null, "True" or any other text gives
            // false.
            return result == "true";
        }
        catch (InvalidOperationException ex) // JsCallbackContext failures
        {
            _logger.LogError(ex, "[AudioRecording] StartAudioRecording failed: JS bridge error");
            return false;
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogWarning(ex, "[AudioRecording] StartAudioRecording cancelled");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[AudioRecording] StartAudioRecording failed");
            return false;
        }
    }

    /**
     * A command to end recording audio.
     */
    public byte[] EndAudioRecording()
    {
        try
        {
            var data = Task.Run(() => JsCallbackContext
                .RunAsyncCallback("audioRecordingHandler", new { type = "Stop" })).GetAwaiter().GetResult();
            // A null or empty reply yields an empty array rather than a decode attempt.
            if (string.IsNullOrEmpty(data))
            {
                _logger.LogWarning("[AudioRecording] EndAudioRecording: JS returned empty data");
                return Array.Empty<byte>();
            }

            // The reply is read as Base64; text that is not valid Base64 throws FormatException,
            // caught below.
            return Convert.FromBase64String(data);
        }
        catch (FormatException ex)
        {
            _logger.LogError(ex, "[AudioRecording] EndAudioRecording failed: invalid base64 data");
            return Array.Empty<byte>();
        }
        catch (InvalidOperationException ex) // JsCallbackContext failures
        {
            _logger.LogError(ex, "[AudioRecording] EndAudioRecording failed: JS bridge error");
            return Array.Empty<byte>();
        }
        catch (TaskCanceledException ex)
        {
            _logger.LogWarning(ex, "[AudioRecording] EndAudioRecording cancelled");
            return Array.Empty<byte>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[AudioRecording] EndAudioRecording failed");
            return Array.Empty<byte>();
        }
    }
}
