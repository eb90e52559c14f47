/*
 * Turns a TextContent into IDrawShape records, both for normal painting and while a chunk is being
 * resized. Draw lays out a line range from top to bottom. It draws the wraparound chunks that
 * overlap the range first, then each paragraph in turn through ParagraphRenderer, using each
 * returned y as the top of the next paragraph. It finishes with the frame around the chunk being
 * resized, if there is one. DrawForResize instead places the resize buffer image, the frame and
 * the chunk itself into the given rectangle.
 */
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
 
namespace PelteMex.Rubicon.Drawing.TextContentRenderers;
 
internal class TextContentRenderer : ITextContentRenderer
{
    private readonly TextContent _textContent;
    private RefCountedImageProxy? _resizingDblBuff;
 
    public TextContentRenderer(TextContent textContent)
    {
        _textContent = textContent;
    }
 
    /// <summary>
    /// The interface entry points cast the context to AtomDC, so any other IAtomDC throws
    /// InvalidCastException. This resize entry point also drops null shapes.
    /// </summary>
    IEnumerable<IDrawShape> ITextContentRenderer.DrawForResize(IAtomDC dc, RectangleF rect, RectangleF refreshRect, ContentChunk chunk)
    {
        return DrawForResize((AtomDC)dc, rect, refreshRect, chunk).Where(d => d != null);
    }
 
    IEnumerable<IDrawShape> ITextContentRenderer.Draw(IAtomDC dc, RectangleF iBounds, TextLine? startLine, TextLine? endLine, List<TextHighlightRange>? highlights)
    {
        return Draw((AtomDC)dc, iBounds, startLine, endLine, highlights);
    }
 
    public IEnumerable<IDrawShape> Draw(AtomDC dc, RectangleF iBounds, TextLine? startLine, TextLine? endLine, List<TextHighlightRange>? highlights)
    {
        List<IDrawShape> shapeData = new List<IDrawShape>();
        // Null ends mean the whole content: the range widens to the first and last line.
        if (startLine == null)
            startLine = _textContent.GetFirstLine();
        if (endLine == null)
            endLine = _textContent.GetLastLine();
        Paragraph? startPara = startLine.OwningParagraph;
        Paragraph? endPara = endLine.OwningParagraph;
        RectangleF layoutBounds = iBounds;
        // The top offset moves the layout down and shortens it by the same amount, which keeps the
        // bottom edge fixed.
        float yOffset = _textContent.GetTopYOffset();
        layoutBounds.Y += yOffset;
        layoutBounds.Height -= yOffset;
 
        shapeData.AddRange(DrawWraparound(dc, startLine, layoutBounds));
        ContentChunk? resizeChunk = _textContent.GetResizeChunk();
        // Within one paragraph, a single call draws from startLine to endLine.
        if (startPara == endPara)
        {
            (float nextY, IEnumerable<IDrawShape>? lineShapes) = ParagraphRenderer.Draw(startPara, dc, layoutBounds, startLine, endLine, highlights);
 
            layoutBounds.Y = nextY;
            shapeData.AddRange(lineShapes);
        }
        else
        {
            int iStartPara = _textContent.Paragraphs.IndexOf(startPara);
            int iEndPara = _textContent.Paragraphs.IndexOf(endPara);
            // If either paragraph is missing from the content, no lines are drawn. Only the
            // wraparound chunks and the resize frame are returned.
            if (iStartPara >= 0 && iEndPara >= 0)
            {
                if (iEndPara < iStartPara)
                {
                    int temp = iStartPara;
                    iStartPara = iEndPara;
                    iEndPara = temp;
                }
 
                (float nextY, IEnumerable<IDrawShape>? lineShapes) = ParagraphRenderer.Draw(startPara, dc, layoutBounds, startLine, null, highlights);
 
                // Each paragraph starts at the y returned for the previous one, so the paragraphs
                // stack without overlapping.
                layoutBounds.Y = nextY;
                shapeData.AddRange(lineShapes);
 
                // The paragraphs strictly between the two ends are drawn whole, with null start
                // and end lines. The start paragraph was drawn from startLine to its end, and the
                // end paragraph is drawn from its beginning to endLine.
                for (int i = iStartPara + 1; i < iEndPara; ++i)
                {
                    (nextY, lineShapes) = ParagraphRenderer.Draw(_textContent.Paragraphs[i], dc, layoutBounds, null, null, highlights);
                    layoutBounds.Y = nextY;
                    shapeData.AddRange(lineShapes);
                }
 
                (nextY, lineShapes) = ParagraphRenderer.Draw(endPara, dc, layoutBounds, null, endLine, highlights);
                layoutBounds.Y = nextY;
                shapeData.AddRange(lineShapes);
            }
        }
 
        // The frame is added last, so it follows every text shape in the list.
        shapeData.AddRange(DrawResizeFrame(dc, startLine, resizeChunk));
        return shapeData;
    }
 
    /// <summary>
    /// Starts a resize with an empty buffer: the text is drawn as shapes, not into a bitmap, so
    /// there is no picture of it to keep. The buffer of an earlier resize is released.
    /// </summary>
    public void InitResizeDoubleBuffer()
    {
        _resizingDblBuff?.Dispose();
        _resizingDblBuff = null;
    }

    public IEnumerable<IDrawShape> DrawForResize(AtomDC dc, RectangleF rect, RectangleF refreshRect, ContentChunk chunk)
    {
        // Owner must be set, or this line throws. The image keeps refreshRect's own position and
        // takes only the size from refreshRect1, which is refreshRect shifted by the owner's
        // client origin.
        RectangleF refreshRect1 = new RectangleF(refreshRect.X + _textContent.Owner!.ClientRect.X, refreshRect.Y + _textContent.Owner.ClientRect.Y,
            refreshRect.Width, refreshRect.Height);
 
        // The buffer image comes first, then the frame, then the chunk drawn into rect. After
        // InitResizeDoubleBuffer the image source is null.
        List<IDrawShape> shapeData = new List<IDrawShape>()
        {
            new Shapes.ImageDrawShape() { ImageSrc = _resizingDblBuff, Rect = new RectangleF(refreshRect.X, refreshRect.Y, refreshRect1.Width, refreshRect1.Height) }
        };
        shapeData.AddRange(DrawResizeFrame(dc, rect));
        shapeData.AddRange(chunk.DrawTo(dc, rect));
 
        return shapeData;
    }
 
    private IEnumerable<IDrawShape> DrawWraparound(AtomDC dc, TextLine startLine, RectangleF bounds)
    {
        if (_textContent.WraparoundChunks == null)
            return Array.Empty<IDrawShape>();
 
        List<IDrawShape> shapeData = new List<IDrawShape>();
        // Wraparound chunks use content-wide y. The window of interest runs from the start line's
        // global y down by MaxHeight.
        float globalYStart = _textContent.GlobalYOfLine(startLine);
        foreach (WraparoundChunk wraparoundChunk in _textContent.WraparoundChunks)
        {
            // Touching edges count as overlapping. Example: with the start line at global y 200, a
            // chunk at y 250 and bounds.Y 10, the chunk is drawn at local y 250 - 200 + 10 = 60,
            // and its x is not shifted by bounds.X.
            if (wraparoundChunk.Y <= globalYStart + _textContent.MaxHeight
                && wraparoundChunk.Bottom >= globalYStart)
            {
                shapeData.AddRange(wraparoundChunk.Chunk.Draw(dc, wraparoundChunk.X, wraparoundChunk.Y - globalYStart + bounds.Y, wraparoundChunk.Width, null));
            }
        }
 
        return shapeData;
    }
 
    internal IEnumerable<IDrawShape> DrawResizeFrame(AtomDC dc, TextLine? startLine, ContentChunk? chunk)
    {
        if (chunk != null)
        {
            // ChunkRectangle fills r with the chunk's rectangle relative to the start line. A null
            // chunk yields no frame.
            RectangleF r = new RectangleF();
            _textContent.ChunkRectangle(startLine, chunk, ref r);
            return DrawResizeFrame(dc, r);
        }
 
        return Array.Empty<IDrawShape>();
    }
 
    internal IEnumerable<IDrawShape> DrawResizeFrame(AtomDC dc, RectangleF r)
    {
        // Each frame part becomes a rectangle filled with its own colour and edged in black at
        // width 1. Null parts mean there is no frame.
        List<ResizeFramePart>? resizeFrameParts = _textContent.GetResizeFrameParts(r);
        if (resizeFrameParts == null)
            return Array.Empty<IDrawShape>();
 
        return resizeFrameParts.Select(framePart => new Shapes.RectDrawShape(framePart.Rect, framePart.FillColorOf, Color.Black, 1f)).ToList();
    }
}
