using System.Drawing;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Interface for the drawing of a print represenation
    /// </summary>
    [RubiconObjectProxyable]
    public interface IPagePrintDataGenerator : IDisposable
    {
        /// <summary>
        /// renders a page to be printed
        /// </summary>
        /// <param name="pageId">Page Id of the page to print</param>
        /// <returns>returns an object containing the metadata that was generated - this is used to serialize the
        /// information back to the server side so that the print preview can draw something similar to the print</returns>
        PrintPageRenderData PrintPage( string pageId );

        /// <summary>
        /// Same as the single-argument overload, but the page is drawn shifted by the given offset.
        /// </summary>
        PrintPageRenderData PrintPage( string pageId, PointF offset );
    }
}
