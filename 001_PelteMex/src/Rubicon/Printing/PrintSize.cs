/*
 * Float width and height with implicit conversions from AtomSizeF and System.Drawing.Size, and
 * back to AtomSizeF, so these types can stand in for one another. Converting a null PrintSize to
 * AtomSizeF throws NullReferenceException.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public class PrintSize
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public static implicit operator PrintSize(AtomSizeF size)
        {
            return new PrintSize() { Width = size.Width, Height = size.Height };
        }

        public static implicit operator PrintSize(System.Drawing.Size size)
        {
            return new PrintSize() { Width = size.Width, Height = size.Height };
        }

        public static implicit operator AtomSizeF(PrintSize size)
        {
            return new AtomSizeF(size.Width, size.Height);
        }
    }
}
