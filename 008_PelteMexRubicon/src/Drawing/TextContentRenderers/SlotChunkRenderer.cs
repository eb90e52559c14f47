/*
 * Draws a slot chunk's Value string in a bold form of the chunk's font and in the chunk's
 * SlotColor, instead of the text and colour its format would give. The private MakeFont hides the
 * base version, so Draw, GetWidth and GetHeight here all use the same bold font and layout agrees
 * with the drawn text. Without an owner context, width and height are 0.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Atom;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Drawing.TextContentRenderers;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// This chunk is used to highlight sentence slots in a larger piece of text.
    /// </summary>
    internal class SlotChunkRenderer : ContentChunkRenderer<SlotChunk>
    {
        private readonly SlotChunk _chunk;

        public SlotChunkRenderer(SlotChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            var font = MakeFont();

            var shapeData = new List<IDrawShape>();
            DrawBackground(shapeData, dc, x, y);
            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            // The wd argument is not used; the text shape takes its measured size.
            DrawString(shapeData, dc, _chunk.Value, font, _chunk.GetAdjustedColor(_chunk.SlotColor), x, y);

            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, _chunk.Value, 0, -1, font);

            return shapeData;
        }

        /// <summary>
        /// Because of `new`, calls from this class bind to the bold version below.
        /// </summary>
        private new FontDescr MakeFont() => MakeFont(out _);

        private FontDescr MakeFont(out FontDescr descr)
        {
            // Regular becomes Bold; any other style keeps its flags with Bold ORed in, so a style
            // that is already bold is left as it is.
            AtomFontStyle style = _chunk.TextFormat.FontDescr.Style;
            if (style == AtomFontStyle.Regular)
                style = AtomFontStyle.Bold;
            else
                style |= AtomFontStyle.Bold;

            var chunkFontDescr = _chunk.TextFormat.FontDescr;
            descr = new FontDescr(chunkFontDescr.Name, chunkFontDescr.PtSize, style);
            return descr;
        }

        public override float GetWidth()
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
                return 0;

            return MeasureDisplayStringWidth(dc, _chunk.Value, MakeFont());
        }

        public override float GetHeight(out float descent)
        {
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
            {
                descent = 0;
                return 0;
            }

            return MeasureDisplayStringHeight(dc, _chunk.Value, MakeFont(), out descent);
        }
    }
}
