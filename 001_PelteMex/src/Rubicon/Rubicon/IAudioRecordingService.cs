/*
 * A start call reports success, and the matching end call returns the recorded bytes.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IAudioRecordingService
{
    bool StartAudioRecording();

    byte[] EndAudioRecording();
}
