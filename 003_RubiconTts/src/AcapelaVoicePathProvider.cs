/*
 * Yields two Acapela voice directories: an immutable one under the embedded voice path, then a
 * mutable install target under the voice data path, which is created if missing.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class AcapelaVoicePathProvider : ITtsVoicePathProvider
    {
        private string _embeddedVoicePath = string.Empty;
        private string _voiceDataPath = string.Empty;


        public AcapelaVoicePathProvider(string embeddedVoicePath, string voiceDataPath)
        {
            _embeddedVoicePath = embeddedVoicePath;
            _voiceDataPath = voiceDataPath;
        }

        public IEnumerable<VoicePath> GetVoicePaths()
        {
            string embeddedVoicePath = GetVoicesPath(_embeddedVoicePath);
            var installableVoicePath = new DirectoryInfo(GetVoicesPath(_voiceDataPath));

            // Provide the embedded voice path as an immutable voice path.
            yield return new VoicePath(embeddedVoicePath, VoicePathType.Immutable);

            // This check runs lazily, so the directory is only created once enumeration moves past
            // the first yielded path.
            if (!installableVoicePath.Exists)
            {
                installableVoicePath.Create();
            }

            // Provide the install target voice path as a mutable voice path.
            yield return new VoicePath(installableVoicePath.FullName, VoicePathType.Mutable);
        }

        /// <summary>
        /// Both base paths go through this override point, so "/data" becomes
        /// "/data/Acapela/voices".
        /// </summary>
        protected virtual string GetVoicesPath(string voiceEnginePath)
        {
            return Path.Combine(voiceEnginePath, "Acapela", "voices");
        }
    }
}
