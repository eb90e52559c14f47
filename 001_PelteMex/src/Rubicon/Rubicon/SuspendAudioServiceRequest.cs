namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to suspend the audio service.
    /// </summary>
    public class SuspendAudioServiceRequest : IAudioPlaybackRequest
    {
        /// <summary>
        /// Acts on the whole audio service rather than on a single item.
        /// </summary>
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.SuspendService;

        public string RequestId { get; set; }
    }
}
