/*
 * Progress report for one voice operation, carrying the voice, a progress value, and completion
 * and error flags.
 */
using System;
namespace PelteMex.Rubicon.TTS;

public class TtsOperationProgress
{
    public RubiconVoiceInfo VoiceInfo { get; set; } = null;
    public float Progress { get; set; } = 0;
    public bool Complete { get; set; } = false;
    public bool Error { get; set; } = false;
}
