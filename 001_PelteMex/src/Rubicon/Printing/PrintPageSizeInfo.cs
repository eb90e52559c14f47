/*
 * Holds a printed page's output geometry: paper and content size, translation, margins and an
 * overflow flag.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public class PrintPageSizeInfo
    {
        public AtomSizeF PageSize { get; set; }
        public AtomSizeF ContentSize { get; set; }
        public AtomPointF Translation { get; set; }
        public PageMargins Margins { get; set; }
        public bool OverflowsBounds { get; set; }
    }
}
