/*
 * Static helpers that move points and rectangles between an atom's local and client coordinates,
 * screen coordinates and a page's coordinates. Atoms and pages each carry a ScreenMatrix into
 * screen space. Page coordinates come from applying the inverse of the page's matrix, which is
 * computed on a clone.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing.CoordinateConversion
{
    public static class CoordinateConverter
    {

        public static RectangleF ScreenRectF(Atom.Atom atom)
        {
            var localRect = (RectangleF) atom.LocalRect ;
            var screenRect = atom.ScreenMatrix.TransformRect(localRect);
            return screenRect;
        }
        public static PointF ScreenToPageF(PointF point, Page page)
        {
            var mat = page.ScreenMatrix.Clone();
            mat.Invert();
            mat.TransformPoint(ref point);
            return point;
        }
        public static PointF ClientToScreenF(Atom.Atom atom, PointF point)
        {
            // Client coordinates are shifted by the ClientRect origin into local coordinates
            // before the screen matrix applies; with ClientRect at (5, 7), point (1, 1) becomes
            // local (6, 8).
            point.X += atom.ClientRect.X;
            point.Y += atom.ClientRect.Y;
            atom.ScreenMatrix.TransformPoint(ref point);
            return point;
        }

        public static PointF PageToScreenF(PointF point, Page page)
        {
            page.ScreenMatrix.TransformPoint(ref point);
            return point;
        }
        public static RectangleF ScreenToPageF(RectangleF rect, Page page)
        {
            var mat = page.ScreenMatrix.Clone();
            mat.Invert();
            return mat.TransformRect(rect);
        }
        
        public static RectangleF PageToScreenF(RectangleF rect, Page page)
        {
            return page.ScreenMatrix.TransformRect(rect);
        }

        public static RectangleF ToPageRectF(Atom.Atom atom)
        {
            Page page = atom.PageOf();
            // An atom that is on no page has no page space, so this throws
            // InvalidOperationException instead of returning a rectangle.
            if (page == null)
            {
                throw new System.InvalidOperationException("Cannot get the page rectangle of an atom with no page");
            }
            return ToPageRectF(atom, page);
        }

        public static RectangleF ClientToScreenF(Atom.Atom atom, RectangleF clientRect)
        {
            clientRect.X += atom.ClientRect.X;
            clientRect.Y += atom.ClientRect.Y;
            return atom.ScreenMatrix.TransformRect(clientRect);
        }
        
        public static RectangleF ToPageRectF(Atom.Atom atom, Page page)
        {
            return LocalToPageRectF(atom, page, (RectangleF) atom.LocalRect);
        }

        public static RectangleF LocalToPageRectF(Atom.Atom atom, Page page, RectangleF rect)
        {
            // Combines the atom's screen matrix with the inverse page matrix into one transform,
            // taking local coordinates through screen space into page space.
            var rmat = atom.ScreenMatrix.Clone();
            var lmat = page.ScreenMatrix.Clone();
            lmat.Invert();
            rmat.Multiply(lmat, AtomMatrixOrder.Prepend);
            return rmat.TransformRect(rect);
        }
        
        public static Rectangle PageRectFToBounds(Atom.Atom atom, Page page, RectangleF pageRect)
        {
            // Combines the page matrix, the inverse of the atom's screen matrix and the parent's
            // LocalClientMatrix, then rounds the result with Rectangle.Round; atom.Parent must not
            // be null.
            var rmat = atom.ScreenMatrix.Clone();
            var lmat = page.ScreenMatrix.Clone();
            rmat.Invert();
            lmat.Multiply(rmat, AtomMatrixOrder.Prepend);
            lmat.Multiply(atom.Parent.LocalClientMatrix, AtomMatrixOrder.Prepend);
            return Rectangle.Round(lmat.TransformRect(pageRect));
        }
    }
}
