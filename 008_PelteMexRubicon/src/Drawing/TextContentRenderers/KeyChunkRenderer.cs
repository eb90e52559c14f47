/*
 * Renders a key chunk as one run of text: its full text from GetText(0, -1), in a copy of the
 * chunk's font and its adjusted text colour, with background and highlight passes around it. Width
 * and height measure that same text and font on the chunk's owner context, so layout agrees with
 * what Draw emits. Without an owner context both are 0.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal class KeyChunkRenderer : ContentChunkRenderer<KeyChunk>
    {
        private readonly KeyChunk _chunk;

        public KeyChunkRenderer(KeyChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            var shapeData = new List<IDrawShape>();

            DrawBackground(shapeData, dc, x, y);

            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            var txt = _chunk.GetText(0, -1);
            FontDescr font = MakeFont();

            // The wd argument is not used; the text shape takes its measured size.
            DrawString(shapeData, dc, txt, font, _chunk.GetAdjustedColor(_chunk.TextFormat.TheColor), x, y);

            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, txt, 0, -1, font);

            return shapeData;
        }

        public override float GetWidth()
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            // A null OwnerDC casts to null, so a chunk with no owner context measures 0 wide.
            if (dc == null)
                return 0;

            var txt = _chunk.GetText(0, -1);
            return MeasureDisplayStringWidth(dc, txt, MakeFont());
        }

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
