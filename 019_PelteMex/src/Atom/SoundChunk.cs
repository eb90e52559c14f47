/*
 * Places a sound reference in a text line; it is marked up and spoken as a sound tag and shown as
 * bracketed text.
 */
using PelteMex.Core;

namespace PelteMex.Atom;

public class SoundChunk : ContentChunk
{
    private string _soundId;
    // Unsupported sounds will display as text
    private string _text;
    /// <summary>
    /// Keeps the display text in step with the id: "chime" shows as "[chime]", while null or empty
    /// shows as "[Unknown sound]".
    /// </summary>
    public string SoundId
    {
        get => _soundId;
        set
        {
            _soundId = value;
            if (string.IsNullOrEmpty(_soundId))
                _text = "[Unknown sound]";
            else
                _text = "[" + _soundId + "]";
        }
    }

    public static string EncodeMarkup(string soundId)
    {
        // Doubles each backslash, so a\b is written as a\\b inside the quotes; a null soundId
        // throws here.
        string escapedSoundId = soundId.Replace("\\", "\\\\");
        return "{:sound='" + escapedSoundId + "'}";
    }

    private System.Text.StringBuilder _markedUpTextBuilder = new System.Text.StringBuilder();
    public SoundChunk(TextLine line, TextFormatting format, SpeechStyle style, string soundId)
        :
        base (line, format, style)
    {
        SoundId = soundId;
    }

    public override ContentChunk DeepCopyOf()
    {
        return new SoundChunk(_parentTextLine, new TextFormatting(_format),  SpeechStyle.Copy(_speechStyle), _soundId);
    }

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        _markedUpTextBuilder.Length = 0;
        if (includeFormatting) _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
        _markedUpTextBuilder.Append(EncodeMarkup(_soundId));
        return _markedUpTextBuilder.ToString();
    }

    public override string GetText(int pos1, int pos2)
        => _text;

    /// <summary>
    /// Returns the sound markup rather than the bracketed display text, so speech output gets the
    /// sound tag; it reuses the same builder as GetMarkedUpText.
    /// </summary>
    public override string GetSpeakingText(int pos1, int pos2)
    {
        _markedUpTextBuilder.Length = 0;
        _markedUpTextBuilder.Append(EncodeMarkup(_soundId));
        return _markedUpTextBuilder.ToString();
    }
}
