/*
 * Holds a named slot and its current value inside a text line; it is marked up as a slot tag and
 * read or spoken as just the value.
 */
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom;

public class SlotChunk : ContentChunk
{
    private string _slotName;
    private string _value;
    private Color _slotColor;
    public string SlotName { get => _slotName; set => _slotName = value; }
    public string Value { get => _value; set => _value = value; }
    public Color SlotColor { get => _slotColor; set => _slotColor = value; }
    /// <summary>
    /// Both name and value pass through EmbeddableLabel before going inside the quotes.
    /// </summary>
    public static string EncodeMarkup(string slotName, string value)
        => $"{{:slot='{TextContent.EmbeddableLabel(slotName)}' value='{TextContent.EmbeddableLabel(value)}'}}";

    private System.Text.StringBuilder _markedUpTextBuilder = new System.Text.StringBuilder();
    public SlotChunk(TextLine line, TextFormatting format, SpeechStyle style, string slotname, string slotvalue)
        :
        base(line, format, style)
    {
        _slotName = slotname;
        _value = slotvalue;
        // New slots start blue, and DeepCopyOf calls this constructor, so a copy's color is blue
        // rather than the current SlotColor.
        _slotColor = Color.Blue;
    }

    public override ContentChunk DeepCopyOf()
    {
        return new SlotChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _slotName, _value);
    }

    public override bool IsSelectable()
        => true;

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        _markedUpTextBuilder.Length = 0;
        if (includeFormatting) _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
        _markedUpTextBuilder.Append(EncodeMarkup(_slotName, _value));
        return _markedUpTextBuilder.ToString();
    }

    /// <summary>
    /// Ignores the positions and returns the whole value, as GetSpeakingText does, so the slot acts
    /// as one unit.
    /// </summary>
    public override string GetText(int pos1, int pos2)
        => _value;

    public override string GetSpeakingText(int pos1, int pos2)
        => _value;
}
