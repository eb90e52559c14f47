/*
 * Audio actions travel as requests tagged with a type, and each one goes through a single
 * processing method.
 */
namespace PelteMex.Rubicon.Rubicon;

public enum AudioPlaybackRequestType
{
    Play,
    Pause,
    Resume,
    Halt,
    HaltAll,
    SuspendService,
    ResumeService
}

public interface IAudioPlaybackRequest
{
    AudioPlaybackRequestType RequestType { get; }
}

public interface IAudioPlaybackService
{
    void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request);
}
