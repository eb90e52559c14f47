namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to pause an audio item by its id.
    /// </summary>
    public class PauseAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Pause;

        /// <summary>
        /// Must match the RequestId of an earlier play request.
        /// </summary>
        public string RequestId { get; set; }
    }
}
