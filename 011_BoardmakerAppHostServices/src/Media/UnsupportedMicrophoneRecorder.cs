namespace Boardmaker.AppHostServices.Media
{
    /// <summary>
    /// A capture device as the recorder lists it; Id is what StartAsync takes.
    /// </summary>
    public record MicrophoneDevice(string Id, string Name);

    /// <summary>
    /// The recorder of a host that captures no audio itself (recording runs in the page): it lists
    /// no microphone and refuses to record.
    /// </summary>
    public class UnsupportedMicrophoneRecorder : IMicrophoneRecorder
    {
        public Task<MicrophoneDevice[]> ListMicrophonesAsync()
        {
            return Task.FromResult(Array.Empty<MicrophoneDevice>());
        }

        public Task StartAsync(string deviceId)
        {
            return Task.FromException(new NotSupportedException("Microphone recording is not supported on this host."));
        }

        public Task<byte[]> StopAsync()
        {
            return Task.FromException<byte[]>(new NotSupportedException("Microphone recording is not supported on this host."));
        }
    }
}
