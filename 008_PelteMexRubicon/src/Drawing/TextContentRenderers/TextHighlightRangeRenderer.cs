/*
 * Adds the shapes for one highlight range over a run of text at x, y, sized wd by hgt. The
 * primary, fill and outline types each add a rectangle. The text-colour type redraws part of the
 * text in the range colour through ContentChunkRenderer.DrawString, and other types add nothing.
 */
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
using PelteMex.Core;
 
namespace PelteMex.Rubicon.Drawing.TextContentRenderers;
 
public class TextHighlightRangeRenderer
{
    public static void Draw(List<IDrawShape> shapeData, TextHighlightRange highlightRange, AtomDC dc, float x, float y, float wd, float hgt, string? text, int idx, int len, FontDescr font)
    {
        switch (highlightRange.highlightType)
        {
            case TTSRangeHighlightType.Primary:
                shapeData.Add(new Shapes.RectDrawShape(new RectangleF(x, y, wd, hgt), TextContent.HighlightColor, TextContent.HighlightColor, 1f));
                break;
            case TTSRangeHighlightType.FillColor:
                shapeData.Add(new Shapes.RectDrawShape(new RectangleF(x, y, wd, hgt), highlightRange.color, highlightRange.color, 1f));
                break;
            case TTSRangeHighlightType.OutlineColor:
                // A null fill with an outline 2 wide gives a frame only.
                shapeData.Add(new Shapes.RectDrawShape(new RectangleF(x, y, wd, hgt), null, highlightRange.color, 2f));
                break;
            case TTSRangeHighlightType.TextColor:
                if (text != null)
                {
                    // idx is clamped to 0..text.Length, and a negative len means "to the end".
                    // Example: "hello" with idx 3 and len 5 gives start 3 and length min(5, 2) =
                    // 2, so "lo"; idx 9 gives an empty string. Null text draws nothing.
                    int start = Math.Min(Math.Max(idx, 0), text.Length);
                    string sub;
                    if (start == 0 && len < 0)
                        sub = text;
                    else if (len < 0)
                        sub = text.Substring(start);
                    else
                        sub = text.Substring(start, Math.Min(len, text.Length - start));
 
                    ContentChunkRenderer<ContentChunk>.DrawString(shapeData, dc, sub, font, highlightRange.color, x, y);
                }
                break;
        }
    }
}
