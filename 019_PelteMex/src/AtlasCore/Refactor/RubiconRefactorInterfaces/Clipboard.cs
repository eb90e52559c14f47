namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    using System.IO;
    
    /// <summary>
    /// Provides methods to place data on and retrieve data from the Clipboard. This class cannot be inherited.
    /// </summary>
    public sealed class Clipboard
    {
        /// <summary>
        /// Process-wide text shared by every caller; it never reaches the system clipboard and is
        /// lost when the process exits.
        /// </summary>
        private static string _text;

        /// <summary>
        /// Returns whether or not there is text data on the clipboard.
        /// </summary>
        /// <returns>true if the clipboard contains data that can be converted to a text format; otherwise false.</returns>
        public static bool ContainsText() => _text != null;

        /// <summary>
        /// Retrieves audio data from the Clipboard. Audio data is not supported.
        /// </summary>
        /// <returns>Always null.</returns>
        public static Stream GetAudioStream() => null;

        /// <summary>
        /// Retrieves text data from the Clipboard.
        /// </summary>
        /// <returns>A String containing the text data on the Clipboard. If there is no text on the Clipboard, this returns null.</returns>
        public static string GetText() => _text;

        /// <summary>
        /// Places text data on the Clipboard.
        /// </summary>
        /// <param name="text">The String to place on the Clipboard. </param>
        public static void SetText(string text) => _text = text;

        /// <summary>
        /// Accepts text data in a specific format. This overload does not store the text.
        /// </summary>
        /// <param name="text">The String to place on the Clipboard. </param>
        /// <param name="format">The format in which to place the data. </param>
        public static void SetText(string text, TextDataFormat format)
        {
           
        }
    }
}
