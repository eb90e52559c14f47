/*
 * Represents a text chunk shown as a button with a symbol found for its label, plus an optional
 * sound file or speech text. Every edit to the label (insert, append, delete, split) runs
 * Resymbolate. Resymbolate asks LWDataManager for the best symbol using settings from the owning
 * text's IAtomSymbolatable owner, then clears the render cache and invalidates the owner. Markup
 * output writes the label, symbol and sense, then either the sound or the speech attribute.
 * Speaking prefers the sound file, then the speech text, then the label.
 */
using System;
using System.Text;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.Atom;

public class SymButtonChunk : TextChunk
{
    public   string      SoundFile      { get; set; }
    public   string      SpeechText     { get; set; }
    public   bool        HighlightSymbol {get; set;}

    /// <summary>
    /// Symbol reference for the chunk
    /// </summary>
    protected SymbolReference _symbolRef;
    public   SymbolReference  SymbolRef
    {
        get => _symbolRef;
        set
        {
            _symbolRef = value;
            ChunkRenderer.InvalidateCache();
        }
    }

    protected StringBuilder _markedUpTextBuilder;

    /// <summary>
    /// Starts at -1 and is set once by the constructor; copies and split-off chunks pass -1.
    /// </summary>
    public float SymbolateHeightDefault { get; } = -1;

    public SymButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label,
                          SymbolReference symbolRef, int symHgt)
        : base(line, format, style, label)
    {
        SymbolateHeightDefault = symHgt;
        _symbolRef = symbolRef;
        _markedUpTextBuilder = new StringBuilder();
        // With no symbol given, a lookup runs at once, but it only finds one if the line already
        // belongs to an IAtomSymbolatable owner.
        if (_symbolRef == null) Resymbolate(true);
    }

    public float GetLocalWidth() => ChunkRenderer.GetLocalWidth();

    public SymButtonChunk(TextLine line, TextFormatting format, SpeechStyle style, string label,
                          SymbolReference symbolRef, string soundFile, string speechText, int symHgt)
        : this(line, format, style, label, symbolRef, symHgt)
    {
        SoundFile = soundFile;
        SpeechText = speechText;
    }

    /// <summary>
    /// Gives the copy a clone of the symbol reference, not this chunk's instance, and resets the
    /// symbol height to -1.
    /// </summary>
    public override ContentChunk DeepCopyOf()
        => new SymButtonChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), UnicodeText.Text, 
                              _symbolRef == null ? null : _symbolRef.Clone(), SoundFile, SpeechText, -1);

    /// <summary>
    /// Splits the chunk at the given character to create a second chunk
    /// </summary>
    /// <param name="pos"> position to split at in the marked up line </param>
    /// <returns> the second chunk created by the split </returns>
    public override ContentChunk SplitAt(TextPosition pos)
    {
        // After a split that returns a SymButtonChunk, this chunk refetches its symbol for its
        // current label; the new chunk got its own in NewChunkFromSplit.
        var newChunk = base.SplitAt(pos) as SymButtonChunk;
        if (newChunk != null)
        {
            Resymbolate(true);
        }
        return newChunk;
    }

    protected override ContentChunk NewChunkFromSplit(TextLine line, TextFormatting format, SpeechStyle style, string text)
    {
        // Split-off parts start with no symbol and height -1; the constructor already looks a
        // symbol up, and the explicit call below repeats that.
        var chunk = new SymButtonChunk(line, format, style, text, null, -1);
        chunk.Resymbolate(true);
        return chunk;
    }

    /// <summary>
    /// Looks only at the first character: a chunk whose label starts with '.', '?' or '!' counts as
    /// ending a sentence.
    /// </summary>
    public override bool IsEndSentenceChunk()
    {
        string ch = CharacterAt(0);
        if (ch.Equals(".") || ch.Equals("?") || ch.Equals("!")) return true;

        return false;
    }

    public override int LastIndex()
    {
        // Clamps to 0, so the result is never negative, even for an empty label.
        return Math.Max(base.LastIndex(), 0);
    }

    /// <summary>
    /// Example: label L and a symbol with SenseId 3 give {:button label='L' symbol='id' sense='3'},
    /// where the closing quote of sense comes from the final append. A null symbolRef gives an
    /// empty symbol.
    /// </summary>
    public new static string EncodeMarkup(string label, SymbolReference symbolRef)
    {
        var markup = "{:button label='" + TextContent.EmbeddableLabel(label) + "' symbol='";
        if (symbolRef != null) {
            markup += TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier);
            if (symbolRef.SenseId != 0)
                markup += "' sense='" + symbolRef.SenseId.ToString();
        }
        markup += "'}";
        return markup;
    }

    public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
    {
        _markedUpTextBuilder.Length = 0;
        if (includeFormatting) _markedUpTextBuilder.Append(_format.GetMarkup(prevFormat));
        _markedUpTextBuilder.Append("{:button label='");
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
        // Sound and speech are exclusive in the output: when SoundFile is non-empty it is written
        // and SpeechText is dropped.
        if (!string.IsNullOrEmpty(SoundFile))
        {
            _markedUpTextBuilder.Append(" sound='");
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(SoundFile));
            _markedUpTextBuilder.Append("'");
        }
        else if (!string.IsNullOrEmpty(SpeechText))
        {
            _markedUpTextBuilder.Append(" speech='");
            _markedUpTextBuilder.Append(TextContent.EmbeddableLabel(SpeechText));
            _markedUpTextBuilder.Append("'");
        }
        _markedUpTextBuilder.Append("}");
        return _markedUpTextBuilder.ToString();
    }

    public override string GetText(int pos1, int pos2) => base.GetText(pos1, pos2);

    public override bool CanSplit() => true;

    public override bool CanSplitForFormat() => false;

    public override string GetSpeakingText(int pos1, int pos2)
    {
        // The sound file wins over speech text, and backslashes are doubled as in
        // SoundChunk.EncodeMarkup, so the result matches a sound tag.
        if (!string.IsNullOrEmpty(SoundFile))
        {
            string escapedSoundFile = SoundFile.Replace("\\", "\\\\");
            return "{:sound='" + escapedSoundFile + "'}" ;
        }
        if (!string.IsNullOrEmpty(SpeechText))
            return SpeechText ;
        return GetText(pos1, pos2);
    }

    /// <summary>
    /// Inserts plain text at the give position, adjusts formatting, and handles empty chunk case
    /// </summary>
    /// <param name="plainText"> plain text to insert </param>
    /// <param name="pos"> position to insert </param>
    public override TextPosition InsertText(string plainText, TextPosition pos) 
    {
        var result = base.InsertText(plainText, pos);
        // Any change to the label can change the best symbol, so each edit refetches it.
        Resymbolate(true);
        return result;
    }

    internal override void AppendText(string plainText) 
    {
        base.AppendText(plainText);
        Resymbolate(true);
    }

    /// <summary>
    /// Deletes text from the chunk, adjusts the formatting
    /// </summary>
    /// <param name="pos1"> deletion starts at this position </param>
    /// <param name="pos2"> deletion ends now</param>
    public override void DeleteText(int pos1, int pos2) 
    {
        base.DeleteText(pos1, pos2);
        Resymbolate(true);
    }   //DeleteText()

    /// <summary>
    /// Sets the _symbolRef to the output of the symbol lookup algorithm on the word in pos.Text
    /// </summary>
    /// <returns>Always true</returns>
    public override bool Resymbolate(bool refetchSymbol)
    {
        // The lookup needs an owner implementing IAtomSymbolatable. Without one, the symbol stays
        // as it is, only the render cache is cleared, and no window is invalidated.
        IAtomSymbolatable parent = null;
        if (OwningTextContent != null && OwningTextContent.Owner != null)
            parent = OwningTextContent.Owner as IAtomSymbolatable;
        //Find a new symbol
        if(refetchSymbol && parent != null)
        {
            // In Use mode the lookup gets the main window's media manager; in other modes it
            // passes null.
            if (OwningTextContent.Owner.Mode == ApplicationMode.Use)
                _symbolRef = LWDataManager.GetBestSymbolRef(UnicodeText.Text, parent.SymbolateWhat, parent.SymbolateWords, OwningTextContent.Owner.MainWindow.MediaManager);
            else
                _symbolRef = LWDataManager.GetBestSymbolRef(UnicodeText.Text, parent.SymbolateWhat, parent.SymbolateWords, null);
        }
        // Cleared even when no lookup ran, so a changed symbol or label is redrawn.
        ChunkRenderer.InvalidateCache();

        //Change the window
        if (parent != null)
            OwningTextContent.Owner.Invalidate();
        return true;
    }

    private bool _disposed;

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (!_disposed)
        {
            // Only an explicit Dispose releases the symbol reference and empties the builder, and
            // only the first time.
            if (disposing)
            {
                if (_symbolRef != null)
                {
                    _symbolRef.Dispose();
                    _symbolRef = null;
                }
                _markedUpTextBuilder.Length = 0;
            }

            _disposed = true;
        }
    }
}
