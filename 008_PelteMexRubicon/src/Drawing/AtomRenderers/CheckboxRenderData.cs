/*
 * Render data for a checkbox or radio button: themed background, frame and check shapes with the
 * rectangles the frame and check were drawn in, or a custom image in place of the check. Dispose
 * releases the image when one is set.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class CheckboxRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> Frame { get; set; }
        public List<IDrawShape> Check { get; set; }
        public AtomRect FrameRect { get; set; }
        public AtomRect CheckRect { get; set; }
        public ImageDrawShape Image { get; set; }

        public override void Dispose()
        {
            Image?.Dispose();
        }
    }
}
