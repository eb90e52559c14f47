namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to resume the audio service.
    /// </summary>
    public class ResumeAudioServiceRequest : IAudioPlaybackRequest
    {
        /// <summary>
        /// Reverses a SuspendAudioServiceRequest for the whole audio service.
        /// </summary>
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.ResumeService;

        public string RequestId { get; set; }
    }
}
