namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to stop all audio playback.
    /// </summary>
    public class HaltAllAudioPlaybackRequest: IAudioPlaybackRequest
    {
        /// <summary>
        /// Carries no id because it applies to every playback.
        /// </summary>
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.HaltAll;
    }
}
