/*
 * Describes one text-to-speech voice and identifies it by a composite VoiceKey built from engine,
 * display name, language, age and gender. Voices are equivalent when their keys match, ignoring
 * case. When an engine voice is wrapped, comparison against another engine voice is delegated to
 * it.
 */
using System;

using Common.NetStandard;

using Microsoft.Extensions.Logging;

using Briteza.Tts;

namespace PelteMex.Rubicon.TTS;

public partial class RubiconVoiceInfo
{
    private static readonly string Separator = "@@";

    public string VoiceKey { get; set; }
    public string DisplayName { get; set; }
    public string Gender { get; set; }
    public string Age { get; set; }
    public string LanguageCode { get; set; }
    public string EngineId { get; set; }
    public bool CanUninstall { get; set; }
    public bool RequiresNetwork { get; set; }
    public string LanguageName { get; set; }

    public TtsVoiceInfo InternalVoiceInfo { get; private set; }

    public RubiconVoiceInfo()
    {
        // Uses empty strings rather than null, so IsEquivalent can call VoiceKey.Equals on a
        // default instance.
        VoiceKey = string.Empty;
        EngineId = string.Empty;
        DisplayName = string.Empty;
        Gender = string.Empty;
        Age = string.Empty;
        LanguageCode = string.Empty;
        CanUninstall = false;
    }

    public RubiconVoiceInfo(string engineId, string displayName, string languageCode, string voiceAge, string voiceGender, bool canUninstall)
    {
        EngineId = engineId;
        DisplayName = displayName;
        Gender = voiceGender;
        Age = voiceAge;
        LanguageCode = languageCode;
        CanUninstall = canUninstall;
        // The key is built once here. Later changes to the individual properties do not rebuild
        // it.
        VoiceKey = BuildKey(engineId, displayName, languageCode, voiceAge, voiceGender);
    }

    private static string BuildKey(string engineId, string displayName, string languageCode, string age, string gender)
    {
        return $"{engineId}{Separator}{displayName}{Separator}{languageCode}{Separator}{age}{Separator}{gender}";
    }

    public bool IsEquivalent(TtsVoiceInfo voiceInfo)
    {
        // With no wrapped voice, the engine voice is converted to a RubiconVoiceInfo and compared
        // by key.
        return InternalVoiceInfo != null ? InternalVoiceInfo.IsEquivalent(voiceInfo) : IsEquivalent(new RubiconVoiceInfo(voiceInfo));
    }
    public bool IsEquivalent(RubiconVoiceInfo voiceInfo)
    {
        // The argument must be non-null. Two keys that differ only in letter case count as the
        // same voice.
        return VoiceKey.Equals(voiceInfo.VoiceKey, StringComparison.OrdinalIgnoreCase);
    }
}
