/*
 * Marks a speech effect in a text line; it shows no text but emits a speechEffect tag for both
 * markup and speech.
 */
using PelteMex.Core;

namespace PelteMex.Atom;

public class SpeechEffectChunk : ContentChunk
{
    private string _effect;

    private bool _disposed = false;

    public string Effect {
        get => _effect;
        // Each change clears the renderer's cache so the chunk is redrawn.
        set
        {
            _effect = value;
            InvalidateDisplayCache();
            return;
        }
    }

    /// <summary>
    /// The effect string is placed between the quotes as given.
    /// </summary>
    public static string EncodeMarkup(string effect)
        => "{:speechEffect='" + effect + "'}";

    public SpeechEffectChunk(TextLine line, TextFormatting format, SpeechStyle style, string effect) : base(line, format, style)
    {
        _effect = effect;
        InvalidateDisplayCache();
    }

    private void InvalidateDisplayCache()
    {
        ChunkRenderer.InvalidateCache();
    }

    public override ContentChunk DeepCopyOf()
        => new SpeechEffectChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _effect);

    public override bool IsSelectable()
        => true;

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        string markedup = "";
        if (includeFormatting) markedup += _format.GetMarkup(prevFormat);
        markedup += EncodeMarkup(_effect);
        return markedup;
    }

    /// <summary>
    /// Returns empty text, so the effect takes no room in plain text while GetSpeakingText still
    /// yields its tag.
    /// </summary>
    public override string GetText(int pos1, int pos2)
        => "";

    public override string GetSpeakingText(int pos1, int pos2)
        => EncodeMarkup(_effect);

    /// <summary>
    /// Base disposal runs on every call; the flag only records that disposal has happened.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!_disposed) _disposed = true;
    }
}
