using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers;

/// <summary>Draws a CodeChunk</summary>
internal class CodeChunkRenderer(CodeChunk chunk) : ContentChunkRenderer<CodeChunk>(chunk)
{
    /// <summary>The chunk this renderer is connected to</summary>
    private readonly CodeChunk _chunk = chunk;

    /// <summary>
    /// Draws the associated chunk using the DC.  Text highlights are an optional list of TextHighlightRange objects that specify spans of text that will be hilighted differently.
    /// </summary>
    public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
    {
        List<IDrawShape> rslt = [];

        DrawBackground(rslt, dc, x, y);
        DrawHighlights(rslt, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

        // Start 0 with length -1 takes the chunk's whole text.
        string text = _chunk.GetText(0, -1);

        FontDescr fontInfo = MakeFont();
        // The text colour goes through GetAdjustedColor instead of being used raw.
        DrawString(rslt, dc, text, fontInfo, _chunk.GetAdjustedColor(_chunk.TextFormat.TheColor), x, y);

        // This call gets the text and font, unlike the one before drawing, so highlights can be
        // measured against the drawn characters.
        DrawHighlights(rslt, HighlightDrawTime.AfterContent, dc, highlights, x, y, text, 0, -1, fontInfo);

        return rslt;
    }

    /// <summary>Returns the width of the chunk</summary>
    public override float GetWidth()
    {
        // Without an owner DC nothing can be measured, so the width is 0; GetHeight also reports 0
        // in that case.
        AtomDC? dc = (AtomDC?)_chunk.OwnerDC;

        if (dc == null)
        {
            return 0;
        }

        string text = _chunk.GetText(0, -1);
        FontDescr font = MakeFont();

        return MeasureDisplayStringWidth(dc, text, font);
    }

    /// <summary>Returns the height of the chunk and the descent below the common baseline</summary>
    public override float GetHeight(out float descent)
    {
        AtomDC? dc = (AtomDC?)_chunk.OwnerDC;

        if (dc == null)
        {
            descent = 0;
            return 0;
        }

        string text = _chunk.GetText(0, -1);
        FontDescr font = MakeFont();

        return MeasureDisplayStringHeight(dc, text, font, out descent);
    }
}
