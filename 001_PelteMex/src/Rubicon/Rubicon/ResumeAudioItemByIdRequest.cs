namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to resume an audio item by its id.
    /// </summary>
    public class ResumeAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Resume;

        /// <summary>
        /// Must match the RequestId of a play request that was paused earlier.
        /// </summary>
        public string RequestId { get; set; }
    }
}
