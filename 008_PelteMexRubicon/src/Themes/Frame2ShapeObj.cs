/*
 * Draws a rounded frame like Frame 1, but with the solid TITLE_SIZE strip along the top edge. The
 * inner rounded rectangle, with only its bottom corners rounded, is clipped out of the outer one.
 * GetRect reports the top strip as the client rectangle and defers to the base otherwise.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
    public class Frame2ShapeObj : ThemeShape
    {
        const int TITLE_SIZE = 25;
        const int FRAME_SIZE = 2;
        const int CORNER_RADIUS = 6;

        public override string Name
        {
            get
            {
                return "Frame 2";
            }
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, Brush bgBrush, Pen borderPenInfo)
        {
            Rectangle outer = rect;

            int borderWidth = 0;
            // The width is truncated to an int. A missing pen leaves the inset at FRAME_SIZE
            // alone.
            if (borderPenInfo != null)
                borderWidth = (int)borderPenInfo.Width;

            Rectangle inner = rect;
            // Moving Y down and shrinking Height by the same amount keeps the bottom edge fixed.
            // For example, Y 0 and Height 100 become Y 25 and Height 75.
            inner.Y = inner.Y + TITLE_SIZE;
            inner.Height -= TITLE_SIZE;

            inner = ThemeHelper.InsetRect(inner, borderWidth + FRAME_SIZE);

            // create shape paths
            DrawingPath pathOuter = ThemeHelper.RoundRect(outer, ThemeHelper.RoundRectLocation.All, CORNER_RADIUS, borderWidth);
            DrawingPath pathInner = ThemeHelper.RoundRect(inner, ThemeHelper.RoundRectLocation.Bottom, CORNER_RADIUS, borderWidth);

            // clip inner rect from outer shape
            pathOuter.AddClippingPath(pathInner, true);

            // A null brush skips drawing entirely, border included.
            if (bgBrush != null)
            {
                // draw shape
                ThemeHelper.DrawShape(drawer, pathOuter, bgBrush, borderPenInfo);
            }
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            if (rectType == ThemeRect.Client)
            {
                // The strip starts at rect.Y and is not shifted by borderWidth before InsetRect,
                // unlike the bottom strip in Frame 1.
                Rectangle title = new Rectangle(rect.X, rect.Y, rect.Width, TITLE_SIZE);
                title = ThemeHelper.InsetRect(title, new Size(borderWidth, borderWidth));
                return title;
            }

            return base.GetRect(rectType, rect, borderWidth);
        }
    }
}
