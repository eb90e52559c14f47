/*
 * Describes one printable tile: page record ID, page name and tile offset, which defaults to zero.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Printing
{
    public class PrintPageInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public PointF Offset { get; set; } = new Point(0, 0);
    }
}
