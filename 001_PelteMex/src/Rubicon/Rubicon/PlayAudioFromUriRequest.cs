namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to play audio from a URI.
    /// </summary>
    public class PlayAudioFromUriRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Play;

        /// <summary>
        /// RequestId identifies this playback for later pause, resume or halt requests.
        /// </summary>
        public string RequestUri { set; get; }
        public string RequestId { get; set; }

        /// <summary>
        /// Called when playback finishes.
        /// </summary>
        public IRubiconCallback PlaybackCompleteCallback { get; set; }
    }
}
