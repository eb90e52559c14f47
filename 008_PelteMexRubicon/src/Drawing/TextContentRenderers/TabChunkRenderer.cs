/*
 * Renders a tab chunk with zero width and the line height of its font, and draws only the
 * highlights that cover it.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    public class TabChunkRenderer : ContentChunkRenderer<TabChunk>
    {
        private readonly TabChunk _chunk;

        public TabChunkRenderer(TabChunk chunk)
            : base(chunk)
        {
            _chunk = chunk;
        }

        public override float GetWidth()
        {
            return 0;
        }

        public override float GetHeight(out float descent)
        {
            var dc = (AtomDC)_chunk.OwnerDC;
            // With no device context to measure on, height and descent are both zero.
            if (dc == null)
            {
                descent = 0;
                return 0;
            }

            // Measures one sample character in the tab's font, so a tab still reports a text-line
            // height and descent.
            return MeasureDisplayStringHeight(dc, "$", _chunk.TextFormat.FontDescr, out descent);
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            var drawParams = new List<IDrawShape>();
            // One call with HighlightDrawTime.All draws the highlights, since the tab draws no
            // content to layer them around.
            DrawHighlights(drawParams, HighlightDrawTime.All, dc, highlights, x, y);
            return drawParams;
        }
    }
}
