/*
 * Represents a tab inside a text line; it is marked up as {:t}, with any formatting markup first,
 * and read as a tab character.
 */
using PelteMex.Core;

namespace PelteMex.Atom;

public class TabChunk : ContentChunk
{
    public static string EncodeMarkup()
    {
        return "{:t}";
    }

    public TabChunk(TextLine line, TextFormatting format, SpeechStyle style)
        :
        base(line, format, style)
    {
    }

    public override ContentChunk DeepCopyOf()
    {
        return new TabChunk(_parentTextLine, new TextFormatting(_format),  SpeechStyle.Copy(_speechStyle));
    }

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        if (includeFormatting) return _format.GetMarkup(prevFormat) + "{:t}";
        return "{:t}";
    }

    /// <summary>
    /// Positions are ignored, so the chunk always yields one tab.
    /// </summary>
    public override string GetText(int pos1, int pos2)
        => "\t";

}
