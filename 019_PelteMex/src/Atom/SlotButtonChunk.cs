/*
 * Represents a symbol button that also carries a slot name and a filler value, and builds on
 * SymButtonChunk for label and symbol handling. It writes itself out as slotButton markup in two
 * ways: from loose values through the static encoder, or from its own state when the line is
 * marked up. Both forms add the slot and value attributes after the symbol and the optional sense.
 */
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;

namespace PelteMex.Atom;

public class SlotButtonChunk : SymButtonChunk
{
    private string _slot;
    private string _filler;
    public string Slot => _slot;
    public string Filler => _filler;

    /// <summary>
    /// Always passes -1 as the symbol height to the base constructor.
    /// </summary>
    public SlotButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label,
                            SymbolReference symbolRef, string slot, string filler)
        : base(line, format, style, label, symbolRef, -1)
    {
        _slot = slot;
        _filler = filler;
    }
    
    /// <summary>
    /// Gives the copy new format and speech style objects and a clone of the symbol reference, and
    /// reuses the slot and filler strings.
    /// </summary>
    public override ContentChunk DeepCopyOf()
        => new SlotButtonChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), UnicodeText.Text, _symbolRef?.Clone(), _slot, _filler);

    /// <summary>
    /// Picks one of three forms. A null symbolRef gives an empty symbol, and a SenseId of 0 gives
    /// the symbol alone. Any other SenseId gives the symbol plus sense; for example, SenseId 2
    /// yields symbol='id' sense='2' height=… before slot and value.
    /// </summary>
    public new static string EncodeMarkup(string label, SymbolReference symbolRef, int height, string slot, string filler)
    {
        string result = null;
        if (symbolRef == null)
            result = $"{{:slotButton label='{TextContent.EmbeddableLabel(label)}' symbol='' height={height} slot='{TextContent.EmbeddableLabel(slot)}' value='{TextContent.EmbeddableLabel(filler)}'}}";
        else if (symbolRef.SenseId == 0)
            result = $"{{:slotButton label='{TextContent.EmbeddableLabel(label)}' symbol='{TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier)}' height={height} slot='{TextContent.EmbeddableLabel(slot)}' value='{TextContent.EmbeddableLabel(filler)}'}}";
        else
            result = $"{{:slotButton label='{TextContent.EmbeddableLabel(label)}' symbol='{TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier)}' sense='{symbolRef.SenseId}' height={height} slot='{TextContent.EmbeddableLabel(slot)}' value='{TextContent.EmbeddableLabel(filler)}'}}";
        return result;
    }

    /// <summary>
    /// Unlike EncodeMarkup, this output carries no height. The label, slot and value pass through
    /// EmbeddableLabel, as EncodeMarkup writes them.
    /// </summary>
    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        // Clears the builder inherited from SymButtonChunk, which is reused on every call.
        _markedUpTextBuilder.Length = 0;
        if (includeFormatting) _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
        _markedUpTextBuilder.Append("{:slotButton label='");
        _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(UnicodeText.Text));
        _markedUpTextBuilder.Append("' symbol='");
        if (_symbolRef != null)
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_symbolRef.MarkupIdentifier));
        _markedUpTextBuilder.Append("'");
        if (_symbolRef != null && _symbolRef.SenseId != 0)
        {
            _markedUpTextBuilder.Append(" sense='");
            _markedUpTextBuilder.Append(_symbolRef.SenseId);
            _markedUpTextBuilder.Append("'");
        }
        _markedUpTextBuilder.Append(" slot='");
        _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_slot));
        _markedUpTextBuilder.Append("' value='");
        _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(_filler));
        _markedUpTextBuilder.Append("'}");
        return _markedUpTextBuilder.ToString();
    }

    public override bool IsSelectable()
        => true;
}
