/*
 * Renders a slot button chunk using everything from SymButtonChunkRenderer except the text colour,
 * which is fixed to blue here, whatever the chunk's format says.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Handles rendering of interactive slot button chunks.
    /// </summary>
    internal class SlotButtonChunkRenderer : SymButtonChunkRenderer, IContentChunkRenderer<SlotButtonChunk>
    {
        public SlotButtonChunkRenderer(SlotButtonChunk chunk) : base(chunk) { }

        protected override Color MakeTextColor()
        {
            return Color.Blue;
        }
    }
}
