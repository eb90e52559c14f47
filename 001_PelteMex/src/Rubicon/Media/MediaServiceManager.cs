/*
 * Bundles the playback, recording and text-to-speech services with a sound manager built over them
 * and an HTTP media streamer that this manager owns. Initialize prepares text-to-speech.
 * StartService launches the streamer on a background task and starts audio. Suspend and resume go
 * to the sound manager first and then to text-to-speech. Dispose releases only the streamer.
 */
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Core;
using PelteMex.Rubicon.TTS;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Media;

public sealed class MediaServiceManager : IMediaServiceManager
{
    private readonly HttpMediaStreamerDaemon _mediaStreamerDaemon;

    public IAudioPlaybackService AudioPlaybackService { get; private set; }
    public IAudioRecordingService AudioRecordingService { get; private set; }
    public ITextToSpeechService TextToSpeechService { get; private set; }
    public ISoundManager SoundManager { get; private set; }
    

    public MediaServiceManager(
        IAudioPlaybackService audioPlaybackService,
        IAudioRecordingService audioRecordingService,
        ITextToSpeechService textToSpeechService,
        ILogger<MediaServiceManager> logger)
    {
        logger.LogDebug("MediaServiceManager created.");

        AudioPlaybackService = audioPlaybackService;
        AudioRecordingService = audioRecordingService;
        TextToSpeechService = textToSpeechService;

        _mediaStreamerDaemon = new HttpMediaStreamerDaemon(logger);

        SoundManager = new SoundManager(this, audioPlaybackService, audioRecordingService, textToSpeechService);
    }

    public string BuildUri(string atomMediaFile)
    {
        // Throws whenever the streamer has no listening URL; StartService runs StartListening on a
        // background task that it does not wait for.
        if (_mediaStreamerDaemon.ListeningURL is not { } uri)
        {
            throw new InvalidOperationException("Media streamer is currently not listening.");
        }
        // The escaped name is appended to the listening URL with no separator added, e.g. URL U
        // and "a b.mp3" give U + "mediaFile/a%20b.mp3"; a null or empty name yields an empty
        // string.
        return (!string.IsNullOrEmpty(atomMediaFile))
            ? uri + "mediaFile/" + Uri.EscapeUriString(atomMediaFile)
            : string.Empty;
    }

    public Task Initialize()
    {
        return TextToSpeechService.InitializeTtsService();
    }

    public void StartService()
    {
        Task.Run(() => { _mediaStreamerDaemon.StartListening(); });
        SoundManager.StartAudioService();
    }

    public void SuspendService()
    {
        SoundManager.SuspendManager();
        TextToSpeechService.SuspendService();
    }

    public void ResumeService()
    {
        SoundManager.ResumeManager();
        TextToSpeechService.ResumeService();
    }

    public void Dispose()
    {
        _mediaStreamerDaemon.Dispose();
    }
}
