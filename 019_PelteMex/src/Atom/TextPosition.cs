/*
 * Addresses a spot in text content by four indices: paragraph, line within the paragraph, chunk
 * within the line, and offset within the chunk. It also orders such spots. A position can be built
 * from raw indices, copied from another position, or derived from a chunk by walking up through
 * its owning line, paragraph and content. The comparison operators compare the indices
 * lexicographically and never look at Content.
 */
using System;

namespace PelteMex.Atom;

public class TextPosition
{
    private TextContent _content;
    private int _paraIdx;
    private int _lineIdx;
    private int _chunkIdx;
    private int _inChunkIdx;

    public TextContent Content
    {
        get { return _content; }
        set { _content = value; }
    }

    public int ParaIdx
    {
        get { return _paraIdx; }
        set { _paraIdx = value; }
    }

    public int LineIdx
    {
        get { return _lineIdx; }
        set { _lineIdx = value; }
    }

    public int ChunkIdx
    {
        get { return _chunkIdx; }
        set { _chunkIdx = value; }
    }

    public int InChunkIdx
    {
        get { return _inChunkIdx; }
        set { _inChunkIdx = value; }
    }

    public TextPosition(TextContent content)
    {
        _content = content;
    }

    public TextPosition(TextPosition pos)
    {
        _content = pos.Content;
        _paraIdx = pos.ParaIdx;
        _lineIdx = pos.LineIdx;
        _chunkIdx = pos.ChunkIdx;
        _inChunkIdx = pos.InChunkIdx;
    }

    public TextPosition(TextContent content, int paraIdx, int lineIdx, int chunkIdx, int inChunkIdx)
    {
        _content = content;
        _paraIdx = paraIdx;
        _lineIdx = lineIdx;
        _chunkIdx = chunkIdx;
        _inChunkIdx = inChunkIdx;
    }

    /// <summary>
    /// Walks upward from the chunk: first its index in the line, then the line's index in the
    /// paragraph, then the paragraph's index in the content. A chunk with no owning line leaves
    /// Content null and every index at 0, which IsAttached reports as detached.
    /// </summary>
    public TextPosition(ContentChunk chunk, int idx = 0)
    {
        _inChunkIdx = idx;
        TextLine owningLine = chunk.OwningLine;
        if (owningLine != null)
        {
            _chunkIdx = owningLine.Chunks.IndexOf(chunk);
            Paragraph owningParagraph = owningLine.OwningParagraph;
            _lineIdx = owningParagraph.Lines.IndexOf(owningLine);
            _paraIdx = owningParagraph.OwningContent.Paragraphs.IndexOf(owningParagraph);
            _content = owningParagraph.OwningContent;
        }
    }

    /// <summary>
    /// An index of -1, as IndexOf gives for an item missing from its parent, makes this false even
    /// when Content is set.
    /// </summary>
    internal bool IsAttached
    {
        get
        {
            return ((_content != null) && (_paraIdx >= 0) && (_lineIdx >= 0) && (_chunkIdx >= 0));
        }
    }

    /// <summary>
    /// Lexicographic: the paragraph decides first, then the line, then the chunk, then the offset.
    /// Example: (2,0,5,9) &lt; (2,1,0,0) is true because the line index decides before the chunk or
    /// offset are read. If either side is null, the result is false.
    /// </summary>
    public static bool operator <(TextPosition pos1, TextPosition pos2)
    {
        if ((pos1 == null) || (pos2 == null))
        {
            return false;
        }
        if (pos1.ParaIdx > pos2.ParaIdx)
        {
            return false;
        }
        if (pos1.ParaIdx < pos2.ParaIdx)
        {
            return true;
        }
        if (pos1.LineIdx > pos2.LineIdx)
        {
            return false;
        }
        if (pos1.LineIdx < pos2.LineIdx)
        {
            return true;
        }
        if (pos1.ChunkIdx > pos2.ChunkIdx)
        {
            return false;
        }
        if (pos1.ChunkIdx < pos2.ChunkIdx)
        {
            return true;
        }
        return pos1.InChunkIdx < pos2.InChunkIdx;
    }

    public static bool operator >(TextPosition pos1, TextPosition pos2)
    {
        if ((pos1 == null) || (pos2 == null))
        {
            return false;
        }
        if (pos1.ParaIdx < pos2.ParaIdx)
        {
            return false;
        }
        if (pos1.ParaIdx > pos2.ParaIdx)
        {
            return true;
        }
        if (pos1.LineIdx < pos2.LineIdx)
        {
            return false;
        }
        if (pos1.LineIdx > pos2.LineIdx)
        {
            return true;
        }
        if (pos1.ChunkIdx < pos2.ChunkIdx)
        {
            return false;
        }
        if (pos1.ChunkIdx > pos2.ChunkIdx)
        {
            return true;
        }
        return pos1.InChunkIdx > pos2.InChunkIdx;
    }

    /// <summary>
    /// Only the four indices are compared, so positions in different TextContent objects with equal
    /// indices are equal. Two nulls are equal; a null and a non-null are not.
    /// </summary>
    public static bool operator ==(TextPosition pos1, TextPosition pos2)
    {
        if (pos1 is null)
        {
            return pos2 is null;
        }
        if (pos2 is null)
        {
            return false;
        }
        if (pos1.ParaIdx != pos2.ParaIdx)
        {
            return false;
        }
        if (pos1.LineIdx != pos2.LineIdx)
        {
            return false;
        }
        if (pos1.ChunkIdx != pos2.ChunkIdx)
        {
            return false;
        }
        if (pos1.InChunkIdx != pos2.InChunkIdx)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Built from &lt; and ==, so with nulls it is true only when both sides are null.
    /// </summary>
    public static bool operator <=(TextPosition pos1, TextPosition pos2)
    {
        return ((pos1 < pos2) || (pos1 == pos2));
    }

    public static bool operator >=(TextPosition pos1, TextPosition pos2)
    {
        return ((pos1 > pos2) || (pos1 == pos2));
    }

    public static bool operator !=(TextPosition pos1, TextPosition pos2)
    {
        return !(pos1 == pos2);
    }
}
