/*
 * Draws one text line as shapes. Chunks are placed left to right from the left edge of the bounds,
 * each sitting on the line's baseline. Chunks that carry a speech style get a box drawn around
 * them, and the boxes of neighbouring chunks with the same style merge into one because their
 * shared side edges are left out.
 */
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
 
namespace PelteMex.Rubicon.Drawing.TextContentRenderers;
 
internal static class TextLineRenderer
{
    public static void Draw(List<IDrawShape> shapeData, TextLine textLine, AtomDC dc, RectangleF bounds, List<TextHighlightRange>? highlights)
    {
        float x = bounds.X;
        float y = bounds.Y;
        // Height minus descent is the baseline's distance from the top of the line.
        float lineHgt = textLine.GetHeightAndDescent(out float descent);
        lineHgt -= descent;
 
        ContentChunk? prevChunk = null;
        for (int i = 0; i < textLine.Chunks.Count; ++i)
        {
            ContentChunk chunk = textLine.Chunks[i];
            float hgt = chunk.GetHeight(out float topBearing);
            hgt -= topBearing;
            // Each chunk's visible height, without its top bearing, ends at the baseline. Example:
            // line height 20 and descent 4 put the baseline at 16; a chunk of height 14 with
            // bearing 2 is 12 tall, so it is drawn at y + 4.
            float yOffset = y + (lineHgt - hgt);
            // The width depends on the chunk's offset from the line start. x then advances by that
            // width, so the chunks abut.
            float wd = textLine.GetChunkWidth(chunk, x - bounds.X);
 
            shapeData.AddRange(chunk.Draw(dc, x, yOffset, wd, highlights));
            ContentChunk? nextChunk = i == textLine.Chunks.Count - 1 ? null : textLine.Chunks[i + 1];
            // The speech-style box spans the full line height, including the descent.
            shapeData.AddRange(DrawSpeechStyle(dc, prevChunk, chunk, nextChunk, x, y, wd, lineHgt + descent));
            prevChunk = chunk;
            x += wd;
        }
 
    }
 
    private static IEnumerable<IDrawShape> DrawSpeechStyle(AtomDC dc, ContentChunk? prevChunk, ContentChunk? chunk, ContentChunk? nextChunk, float x, float y, float wd, float hgt)
    {
        // No box is drawn for a missing chunk or style, a style with no styles set, or a
        // SpeechStyleChunk itself.
        if (chunk == null || chunk.TheSpeechStyle == null || chunk is SpeechStyleChunk || !chunk.TheSpeechStyle.AnyStyles())
            return Array.Empty<IDrawShape>();
 
        Color clr = chunk.GetAdjustedColor(chunk.TheSpeechStyle.DisplayColor());
        PointF topLeft = new PointF(x, y);
        PointF topRight = new PointF(x + wd, y);
        PointF bottomLeft = new PointF(x, y + hgt);
        PointF bottomRight = new PointF(x + wd, y + hgt);
        // Top and bottom edges are always drawn. Side edges appear only at the two ends of a run
        // of same-style chunks.
        List<IDrawShape> shapeData = new List<IDrawShape>()
        {
            new Shapes.LineDrawShape(topLeft, topRight, clr),
            new Shapes.LineDrawShape(bottomLeft, bottomRight, clr)
        };
        // A previous SpeechStyleChunk starts a new run, and a next one ends the run.
        if (prevChunk == null || prevChunk.TheSpeechStyle != chunk.TheSpeechStyle || prevChunk is SpeechStyleChunk)
            shapeData.Add(new Shapes.LineDrawShape(topLeft, bottomLeft, clr));
        if (nextChunk == null || nextChunk.TheSpeechStyle != chunk.TheSpeechStyle || nextChunk is SpeechStyleChunk)
            shapeData.Add(new Shapes.LineDrawShape(topRight, bottomRight, clr));
 
        return shapeData;
    }
}
