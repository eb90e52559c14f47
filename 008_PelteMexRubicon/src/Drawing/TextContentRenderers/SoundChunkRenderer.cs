/*
 * Renders a sound chunk as its full text from GetText(0, -1), in a copy of the chunk's font and
 * its adjusted text colour, over its background and between the before- and after-content
 * highlight passes. GetWidth and GetHeight measure that same text and font on the owner context,
 * and return 0 when there is none.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Draws a sound chunk.
    /// </summary>
    internal class SoundChunkRenderer : ContentChunkRenderer<SoundChunk>
    {
        private readonly SoundChunk _chunk;

        public SoundChunkRenderer(SoundChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            var shapeData = new List<IDrawShape>();

            // The background goes first in the shape list, ahead of the highlights and the text.
            DrawBackground(shapeData, dc, x, y);

            var txt = _chunk.GetText(0, -1);
            var font = MakeFont();

            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            DrawString(shapeData, dc, txt, font, _chunk.GetAdjustedColor(_chunk.TextFormat.TheColor), x, y);

            // The after-content pass also gets the text and font, so highlight drawing can use the
            // chunk's glyph measurements.
            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, txt, 0, -1, font);

            return shapeData;
        }

        public override float GetWidth()
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
                return 0f;

            var txt = _chunk.GetText(0, -1);
            return MeasureDisplayStringWidth(dc, txt, MakeFont());
        }

        /// <summary>
        /// Height and descent come from one measurement of the same text Draw emits.
        /// </summary>
        public override float GetHeight(out float descent)
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
            {
                descent = 0;
                return 0f;
            }

            var txt = _chunk.GetText(0, -1);
            return MeasureDisplayStringHeight(dc, txt, MakeFont(), out descent);
        }
    }
}
