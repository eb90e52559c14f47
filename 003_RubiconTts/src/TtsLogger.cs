/*
 * Adapts the TTS logger interface to Microsoft.Extensions.Logging, writing every message at
 * warning level with a fixed prefix.
 */
using Microsoft.Extensions.Logging;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class TtsLogger : ITtsLogger
    {
        private readonly ILogger _logger;

        public TtsLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Log(string message)
        {
            _logger.LogWarning("TTS Subsystem Message: {Message}", message);
        }
    }
}
