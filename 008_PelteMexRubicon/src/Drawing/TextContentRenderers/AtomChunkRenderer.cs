using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers;

/// <summary>Draws a AtomChunk</summary>
internal class AtomChunkRenderer(AtomChunk chunk) : ContentChunkRenderer<AtomChunk>(chunk)
{
    #region Data Members

    /// <summary>The chunk this renderer is connected to</summary>
    private readonly AtomChunk _chunk = chunk;

    /// <summary>The atoms rendered last cycle</summary>
    private HashSet<string> _lastRenderedAtomIds = [];

    #endregion

    /// <summary>Draws the associated chunk using the DC. Text highlights are an optional list of TextHighlightRange objects that specify spans of text that will be hilighted differently.</summary>
    public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
    {
        List<IDrawShape> rslt = [];

        // A chunk whose text content has no owner is not placed anywhere yet, so it draws nothing,
        // not even highlights.
        if (_chunk.OwningTextContent?.Owner == null)
            return rslt;

        PointF vPos = new PointF(x, y);

        DrawHighlights(rslt, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

        // AtomDrawShape and the render updates are keyed by UniqueId, so an empty ID is replaced
        // before drawing.
        if (string.IsNullOrEmpty(_chunk.Atom.UniqueId))
            _chunk.Atom.GenerateUniqueId();

        // Rounds to the nearest whole pixel before moving the atom, so 10.6 becomes 11 and 10.4
        // becomes 10.
        _chunk.Atom.JustMoveXY((int)(vPos.X + 0.5f), (int)(vPos.Y + 0.5f));

        // The atom draws into its own context and collects its own updates, while its text is
        // still measured by the outer DC.
        ProxyAtomDC proxyDc = new ProxyAtomDC(dc);
        proxyDc.StartNewRenderCycle(AtomDC.InvalidateAll, _lastRenderedAtomIds);
        _chunk.Atom.Draw(proxyDc);

        List<AtomRenderData>? updates = proxyDc.GetRenderUpdates();
        rslt.Add(new AtomDrawShape(_chunk.Atom.UniqueId, updates!));
        // Kept for the next Draw call; replaces the whole previous set rather than adding to it.
        _lastRenderedAtomIds = [.. updates!.Select(a => a.AtomId)];

        DrawHighlights(rslt, HighlightDrawTime.AfterContent, dc, highlights, x, y);

        return rslt;
    }

    /// <summary>Returns the width of the chunk</summary>
    public override float GetWidth()
    {
        return _chunk.Atom.BoundingBox.Width;
    }

    /// <summary>Returns the height of the chunk and the descent below the common baseline</summary>
    public override float GetHeight(out float descent)
    {
        int height = _chunk.Atom.BoundingBox.Height;

        AtomDC? dc = (AtomDC?)_chunk.OwnerDC;

        if (dc == null)
        {
            descent = 0;
            return height;
        }

        // The descent of a sample line in the chunk's font is scaled to the atom's height; the
        // sample word only supplies font metrics.
        float lineHeight = MeasureDisplayStringHeight(dc, "Samply", _chunk.TextFormat.FontDescr, out var lineDescent);
        // Example: a 40-pixel atom, a 20-pixel line and a 5-pixel descent give a descent of 10.
        descent = (_chunk.Atom.BoundingBox.Height * lineDescent) / lineHeight;

        return _chunk.Atom.BoundingBox.Height;
    }
}
