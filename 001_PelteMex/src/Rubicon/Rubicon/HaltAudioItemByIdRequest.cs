namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to stop an audio item by its id.
    /// </summary>
    public class HaltAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Halt;

        /// <summary>
        /// Must match the RequestId of an earlier play request.
        /// </summary>
        public string RequestId { get; set; }
    }
}
