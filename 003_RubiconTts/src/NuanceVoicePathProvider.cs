/*
 * Yields two Nuance voice directories: the engine directory as an immutable path, then a mutable
 * install target under the voice data path, which is created if missing. Only the engine path goes
 * through the overridable method; the data path's suffix is fixed.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NuanceVoicePathProvider : ITtsVoicePathProvider
    {
        private string _voiceEnginePath = string.Empty;
        private string _voiceDataPath = string.Empty;

        public NuanceVoicePathProvider(string voiceEnginePath, string voiceDataPath)
        {
            _voiceEnginePath = voiceEnginePath;
            _voiceDataPath = voiceDataPath;
        }
        public IEnumerable<VoicePath> GetVoicePaths()
        {           
            string enginePath = GetEnginePath(_voiceEnginePath);
            var nuanceVoiceDirectory = new DirectoryInfo(Path.Combine(_voiceDataPath, "Nuance", "voices"));

            // Provide the built-in voice path as an immutable voice path.
            yield return new VoicePath(enginePath, VoicePathType.Immutable);

            // Because the method is an iterator, this runs only when enumeration moves past the
            // first yielded path.
            if (!nuanceVoiceDirectory.Exists)
            {
                nuanceVoiceDirectory.Create();
            }

            // Provide the install target voice path as a mutable voice path.
            yield return new VoicePath(nuanceVoiceDirectory.FullName, VoicePathType.Mutable);
        }

        protected virtual string GetEnginePath(string voiceEnginePath)
        {
            return Path.Combine(voiceEnginePath, "Nuance", "engine");
        }
    }
}
