/*
 * Render data for a button: optional grid lines, plus either a state background image or themed
 * background shapes. Dispose releases each part and skips any part that was never set.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class ButtonRenderData : AtomRenderData
    {
        public AtomBackgroundImageRenderData BackgroundImage { get; set; }
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> GridLines { get; set; }

        public override void Dispose()
        {
            BackgroundImage?.Dispose();
            Background?.ForEach(s => s.Dispose());
            GridLines?.ForEach(s => s.Dispose());
        }
    }
}
