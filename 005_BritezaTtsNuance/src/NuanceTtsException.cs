using System;

namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// An exception containing details of an error from the Nuance native code, relating to text-to-speech synthesis.
    /// </summary>
    public class NuanceTtsException : Exception
    {
        /// <summary>
        /// Details of the error from Nuance.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// The Nuance error code.
        /// </summary>
        public uint ErrorCode { get; }

        /// <summary>
        /// Creates a new NuanceTtsException.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="error">Details of the error from Nuance.</param>
        /// <param name="errorCode">The Nuance error code.</param>
        public NuanceTtsException(string message, string error, uint errorCode) : base(message)
        {
            // Both values are stored as given, so callers can read the engine's own detail text
            // and numeric code separately from the message.
            Error = error;
            ErrorCode = errorCode;
        }
    }
}
