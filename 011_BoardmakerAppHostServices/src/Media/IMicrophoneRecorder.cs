/*
 * Lists microphones, records from one by id, and returns the recorded bytes on stop.
 */
namespace Boardmaker.AppHostServices.Media
{
    public interface IMicrophoneRecorder
    {
        Task<MicrophoneDevice[]> ListMicrophonesAsync();
        Task StartAsync(string deviceId);
        Task<byte[]> StopAsync();
    }
}
