/*
 * Renders a silence chunk as its full text, in a copy of the chunk's font and its adjusted text
 * colour, over its background and between the before- and after-content highlight passes. Width
 * and height measure that same text and font on the owner context, and fall to 0 when the chunk
 * has no owner context.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Handles rendering of silence chunks.
    /// </summary>
    internal class SilenceChunkRenderer : ContentChunkRenderer<SilenceChunk>
    {
        private readonly SilenceChunk _chunk;

        public SilenceChunkRenderer(SilenceChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            var shapeData = new List<IDrawShape>();
            // The background is added before the text, so it sits earlier in the shape list.
            DrawBackground(shapeData, dc, x, y);

            var txt = _chunk.GetText(0, -1);
            var font = MakeFont();

            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);
            DrawString(shapeData, dc, txt, font, _chunk.GetAdjustedColor(_chunk.TextFormat.TheColor), x, y);
            // Only the after-content pass gets the text, length -1 and font, matching the
            // GetText(0, -1) call above.
            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, txt, 0, -1, font);

            return shapeData;
        }

        public override float GetWidth()
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
                return 0;

            var txt = _chunk.GetText(0, -1);
            return MeasureDisplayStringWidth(dc, txt, MakeFont());
        }

        /// <summary>
        /// Descent comes from the same measurement as the height, and is 0 when there is no
        /// context.
        /// </summary>
        public override float GetHeight(out float descent)
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
            {
                descent = 0;
                return 0;
            }

            var txt = _chunk.GetText(0, -1);
            return MeasureDisplayStringHeight(dc, txt, MakeFont(), out descent);
        }
    }
}
