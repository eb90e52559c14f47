/*
 * Defines speech for two channels, ordinary text and audio cues, and each has its own voice, rate
 * and volume settings. It also covers voice preview, listing, install and removal. Speak calls
 * take a delegate whose parameters are the spoken text, a read event and a caller tag. Installing
 * a voice reports progress through a callback and returns the installed voice. The trigger enum
 * names the points in reading that events can mark.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.TTS
{
    public delegate void TtsOperationProgressCallback(TtsOperationProgress progress);

    /// <summary>
    /// Boundary equals Word, so the two names share one value and compare equal.
    /// </summary>
    public enum ReadTextTrigger
    {
        Start,
        Bookmark,
        Word,
        End,
        Unknown,
        Progress,
        // The engines call a word boundary Boundary.
        Boundary = Word
    }

    public delegate void SpeechDelegate( string speechText, ReadTextEvent readTextEvent, object tag );


    /// <summary>
    /// The delegate used to recieve the list of voices that have been loaded.
    /// </summary>
    /// <param name="voices"></param>
    public delegate void VoiceListRecieved( List<RubiconVoiceInfo> voices );

    public interface ITextToSpeechService
    {
        Task InitializeTtsService();

        bool AllowLicensedVoices { get; set; }

        string SpeakingLanguage { get; set; }
        RubiconVoiceInfo DefaultVoice { get; }
        string AudioCueVoice { get; set; }
        int AudioCueRate { get; set; }
        int AudioCueVolume { get; set; }
        string TextToSpeechVoice { get; set; }
        int TextToSpeechRate { get; set; }
        int TextToSpeechVolume { get; set; }

        void Speak( string text, SpeechDelegate speechDelegate );

        void SpeakAudioCue( string text, SpeechDelegate speechDelegate );

        void Halt();

        void Pause();

        void Resume();
        
        bool CanInstallVoice();

        IReadOnlyCollection< string > LicensedEngineUids();

        bool PreviewVoice( string speakingText, string voiceKey, int rate, int volume );

        void HaltPreview();

        RubiconVoiceInfo GetVoiceFromKey( string voiceKey );
        IReadOnlyCollection< RubiconVoiceInfo > GetVoiceList();

        /// <summary>
        /// Takes the voice, a data location and a progress callback of the delegate type declared
        /// at the top.
        /// </summary>
        Task< RubiconVoiceInfo > InstallVoice( RubiconVoiceInfo installVoice, string voiceDataLocation, TtsOperationProgressCallback progressCallback );
        
        Task< bool > RemoveVoice( string voiceKey );

        void SuspendService();

        void ResumeService();
        Task< IReadOnlyCollection< RubiconVoiceInfo >> GetNotInstalledVoices();

        void OpenSystemTtsSettings();

        Task RefreshVoiceList();
    }
}
