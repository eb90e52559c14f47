/*
 * Renders the end-of-paragraph marker invisibly: Draw returns no shapes and the width is 0. The
 * height is still measured from the sample string "$" in the chunk's font, so the marker reports a
 * real line height and descent. Without an owner context, height and descent are 0.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Drawing.TextContentRenderers;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Handles rendering of end of paragraph chunks.
    /// </summary>
    internal class EndOfParaChunkRenderer : ContentChunkRenderer<EndOfParaChunk>
    {
        private readonly EndOfParaChunk _chunk;

        public EndOfParaChunkRenderer(EndOfParaChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            return Enumerable.Empty<IDrawShape>();
        }

        public override float GetWidth()
        {
            /* Invisible */
            return 0f;
        }

        public override float GetHeight(out float descent)
        {
            // A null OwnerDC casts to null, which the check below turns into a height and descent
            // of 0.
            AtomDC dc = (AtomDC)_chunk.OwnerDC!;
            if (dc == null)
            {
                descent = 0;
                return 0f;
            }

            return MeasureDisplayStringHeight(dc, "$", _chunk.TextFormat.FontDescr, out descent);
        }
    }
}
