using System.Globalization;

using Briteza.Tts;

namespace PelteMex.Rubicon.TTS;

public partial class RubiconVoiceInfo
{
    public RubiconVoiceInfo(TtsVoiceInfo voiceInfo)
        : this(voiceInfo, false)
    {
    }

    /// <summary>
    /// Wraps an engine voice: the fields and key come from it, and the voice itself is kept for
    /// the engine.
    /// </summary>
    public RubiconVoiceInfo(TtsVoiceInfo voiceInfo, bool canUninstall)
        : this(voiceInfo.EngineUid, voiceInfo.DisplayName, voiceInfo.Language, voiceInfo.Age.ToString(), voiceInfo.Gender.ToString(), canUninstall)
    {
        InternalVoiceInfo = voiceInfo;
        LanguageName = GetLanguageName(voiceInfo.Language);
    }

    /// <summary>
    /// The language's name in the UI culture; a code that names no known culture stays as it is.
    /// </summary>
    private static string GetLanguageName(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
            return languageCode;
        try
        {
            return CultureInfo.GetCultureInfo(languageCode).DisplayName;
        }
        catch (CultureNotFoundException)
        {
            return languageCode;
        }
    }
}
