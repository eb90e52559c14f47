using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public class SpeechStyleChunk : ContentChunk
{
    private bool _disposed = false;

    public override SpeechStyle TheSpeechStyle
    {
        get => base.TheSpeechStyle;
        set
        {
            base.TheSpeechStyle = value;
            InvalidateDisplayCache();
        }
    }

    public static string EncodeMarkup(SpeechStyle style)
    {
        string markup = "";
        if (style == null)
            return markup;

        if (style.HasVoice && style.Voice != null && style.Voice.Length > 0)
            markup += "{:voice='" + style.Voice + "'}";
        if (style.HasSpeed)
            markup += "{:speed=" + style.Speed.ToString() + "}";
        if (style.HasPitch)
            markup += "{:pitch=" + style.Pitch.ToString() + "}";
        if (style.HasVolume)
            markup += "{:volume=" + style.Volume.ToString() + "}";
        if (style.HasSpell)
            markup += "{:spell}";
        if (style.HasEmphasis)
            markup += "{:emph}";
        if (style.HasContextType && style.ContextType != MPIContextType.MPIContextTypeDEFAULT)
            markup += $"{{:context=" + style.ContextType.ToString() + "}";

        if (markup.Length > 0)
            markup += "{:speechStyle}";
        return markup;
    }

    public static string EncodeDisableStyle(SpeechStyle style)
    {
        string markup = "";
        if (style != null)
        {
            if (style.HasVoice && style.Voice != null && style.Voice.Length > 0)
                markup += "{:voiceEnd}";
            if (style.HasSpeed)
                markup += "{:speedEnd}";
            if (style.HasPitch)
                markup += "{:pitchEnd}";
            if (style.HasVolume)
                markup += "{:volumeEnd}";
            if (style.HasSpell)
                markup += "{:spell-}";
            if (style.HasEmphasis)
                markup += "{:emph-}";
            if (style.HasContextType && style.ContextType != MPIContextType.MPIContextTypeDEFAULT)
                markup += $"{{:contextEnd}}";
        }
        return markup;
    }

    public SpeechStyleChunk(TextLine line, TextFormatting format, SpeechStyle style) : base(line, format, style)
    {
        InvalidateDisplayCache();
    }

    private void InvalidateDisplayCache()
    {
        ChunkRenderer.InvalidateCache();
    }

    public override ContentChunk DeepCopyOf()
        => new SpeechStyleChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));

    public override bool IsSelectable()
    // Users may want to cut out a speech style in order to edit parts of the
    // line that are using that style.
        => true;

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        return "";
    }

    public string GetMarkup(TextFormatting prevFormat, bool includeFormatting, bool includeSpeech)
    {
        string markedup = "";
        if (includeFormatting) markedup += _format.GetMarkup(prevFormat);
        if (includeSpeech) markedup += EncodeMarkup(_speechStyle);
        return markedup;
    }

    public override string GetText(int pos1, int pos2)
    {
        return "";
    }

    public override string GetSpeakingText(int pos1, int pos2)
        => EncodeMarkup(_speechStyle);

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!_disposed) _disposed = true;
    }
}
