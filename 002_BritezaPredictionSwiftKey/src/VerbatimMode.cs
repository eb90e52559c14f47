namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Whether verbatim mode should be enabled for IME-like prediction (i.e., expected continuation).
    /// </summary>
    public enum VerbatimMode
    {
        /// <summary>
        /// Verbatim mode is disabled.
        /// </summary>
        Disabled = 0x00,

        /// <summary>
        /// Verbatim mode is enabled.
        /// </summary>
        Enabled = 0x01,
    }
}
