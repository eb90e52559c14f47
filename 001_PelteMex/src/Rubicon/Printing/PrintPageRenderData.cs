using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Extends the size info with the page identity and the per-atom render data that the PDF
    /// generator consumes.
    /// </summary>
    public class PrintPageRenderData : PrintPageSizeInfo
    {
        /// <summary>
        /// Page ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Page Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Render data for the atoms on the page
        /// </summary>
        public IList<AtomRenderData> RenderData { get; set; }
    }
}
