/*
 * Render data holding a scrollbar's shapes; the list starts empty so renderers can add to it
 * directly, and Dispose releases each shape.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class DvScrollbarRenderData : AtomRenderData
    {
        public List<IDrawShape> Shapes { get; set; }

        public DvScrollbarRenderData()
        {
            Shapes = new List<IDrawShape>();
        }

        public override void Dispose()
        {
            Shapes?.ForEach(s => s.Dispose());
        }
    }
}
