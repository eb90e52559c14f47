/*
 * Passes voice preview, voice listing, licensing, installation, removal and speaking-language
 * calls through to an injected ITextToSpeechService. Installation progress comes back through a
 * callback and is raised to subscribers through a Rubicon event. Preview, halting, single-voice
 * and list lookups, opening system settings and refreshing all tolerate a missing service and
 * return false, null, an empty collection or nothing. The licensing, install, remove,
 * default-voice and language members call the service directly and need one to be present.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brevity;


using PelteMex.Rubicon.Rubicon;

using Microsoft.Extensions.Logging;

using Briteza.Tts;

namespace PelteMex.Rubicon.TTS;

/// <summary>
/// Interface between Rubicon and ITextToSpeechService. 
/// </summary>
[RubiconObjectProxyable]
public class TextToSpeechInterface
{
    private readonly ITextToSpeechService _textToSpeechService;

    /// <summary>
    /// Event that will raise TTS operation progress so we can show progress in UITAF.
    /// </summary>
    public IRubiconEvent<TtsOperationProgress> SendOperationProgress { get; set; }


    public TextToSpeechInterface(ITextToSpeechService textToSpeechService)
    {
        _textToSpeechService = textToSpeechService;
        // need to define like this since using generic
        SendOperationProgress = RubiconEventBuilder.Instance.Create<TtsOperationProgress>();
    }

    /// <summary>
    /// Returns true only when a service exists and its PreviewVoice returns true. With no service,
    /// the null result falls back to false.
    /// </summary>
    public bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume)
    {
        if (_textToSpeechService?.PreviewVoice(speakingText, voiceKey, rate, volume) ?? false)
            return true;
        return false;
    }

    /// <summary>
    /// Returns false only when no service is configured. Otherwise it halts the preview and reports
    /// true without checking the outcome.
    /// </summary>
    public bool HaltPreview()
    {
        if (_textToSpeechService == null) 
            return false;
        _textToSpeechService.HaltPreview();
        return true;
    }

    public RubiconVoiceInfo GetVoice(string voiceKey) => _textToSpeechService?.GetVoiceFromKey(voiceKey);

    public IReadOnlyCollection<RubiconVoiceInfo> GetVoiceList() => _textToSpeechService == null ? Array.Empty<RubiconVoiceInfo>() : _textToSpeechService.GetVoiceList();

    public void SetAllowLicensedVoices(bool allowLicensedVoices) => _textToSpeechService.AllowLicensedVoices = allowLicensedVoices;

    public bool GetAllowLicensedVoices() => _textToSpeechService.AllowLicensedVoices;

    /// <summary>
    /// Serves as the progress callback passed in InstallVoice. Each report is raised to
    /// subscribers, and the raise is not awaited.
    /// </summary>
    public void VoiceInstallationProgress(TtsOperationProgress progress)
    {
        SendOperationProgress.RaiseAsync(progress);
    }

    /// <summary>
    /// Progress from the install flows back through VoiceInstallationProgress into
    /// SendOperationProgress.
    /// </summary>
    public void InstallVoice(RubiconVoiceInfo installVoice, string voiceDataLocation) => _textToSpeechService.InstallVoice(installVoice, voiceDataLocation, VoiceInstallationProgress);

    /// <summary>
    /// The service is asked to remove the voice by its VoiceKey alone.
    /// </summary>
    public async Task<bool> RemoveVoice(RubiconVoiceInfo voiceInfo) => await _textToSpeechService.RemoveVoice(voiceInfo.VoiceKey);

    public bool CanInstallVoice() => _textToSpeechService.CanInstallVoice();

    public IReadOnlyCollection<string> GetLicensedEngineUids() => _textToSpeechService.LicensedEngineUids();

    public RubiconVoiceInfo GetDefaultVoice() => _textToSpeechService.DefaultVoice;

    /// <summary>
    /// sets the language code for the ITextToSpeechService
    /// </summary>
    /// <param name="language">The language to use for TTS</param>
    public void SetSpeechLanguage(string language) => _textToSpeechService.SpeakingLanguage = language.Replace("\"", "").Replace("`", "").Replace("'", "");

    /// <summary>
    /// Returns an empty collection when there is no service. Otherwise it awaits the service's list
    /// of voices that are not installed.
    /// </summary>
    public async Task<IReadOnlyCollection<RubiconVoiceInfo>> GetNotInstalledVoices() => _textToSpeechService == null ? Array.Empty<RubiconVoiceInfo>() : await _textToSpeechService.GetNotInstalledVoices();

    public void OpenSystemTtsSettings() => _textToSpeechService?.OpenSystemTtsSettings();

    public async Task RefreshVoiceList()
    {
        // Does nothing when there is no service, so the awaiting caller simply completes.
        if (_textToSpeechService == null)
            return;
        await _textToSpeechService.RefreshVoiceList();
    }
}
