/*
 * Turns TTS operation progress reports into TtsOperationProgress callbacks tagged with a fixed
 * voice, always marked incomplete and error-free; completion reports are ignored here.
 */
using System;
using PelteMex.Rubicon.TTS;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class TtsOperationProgressCallbackHandler : ITtsOperationProgressCallback<bool>
    {
        private readonly TtsOperationProgressCallback _progressCallback;
        private readonly RubiconVoiceInfo _voiceInfo;

        public float ProgressFrequencyRatio
        {
            get { return 0.1f; }
        }

        public TtsOperationProgressCallbackHandler(RubiconVoiceInfo voiceInfo, TtsOperationProgressCallback progressCallback)
        {
            _voiceInfo = voiceInfo;
            _progressCallback = progressCallback;
        }

        public void OnOperationCompleted(bool wasCancelled, Exception error, bool returnObject)
        {
        }

        public void OnProgressChanged(long unitsReceived, long totalUnits)
        {
            // Ratio of units received to the total, e.g. 250 of 1000 gives 0.25; the float cast
            // avoids integer division, a zero total yields NaN or infinity, and a null callback is
            // skipped.
            _progressCallback?.Invoke(new TtsOperationProgress 
            { 
                Progress = unitsReceived / (float)totalUnits, 
                Complete = false, 
                Error = false, 
                VoiceInfo = _voiceInfo
            });
        }
    }
}
