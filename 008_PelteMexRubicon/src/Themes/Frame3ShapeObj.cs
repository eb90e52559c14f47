/*
 * Draws a rounded ring: an inner rounded rectangle, inset on every side by the border width plus
 * FRAME_SIZE, is clipped out of the outer one, and both have all corners rounded. With no title
 * strip, it reports an empty client rectangle.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
    public class Frame3ShapeObj : ThemeShape
    {
        const int FRAME_SIZE = 2;
        const int CORNER_RADIUS = 6;

        public override string Name
        {
            get
            {
                return "Frame 3";
            }
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, Brush bgBrush, Pen borderPenInfo)
        {
            Rectangle outer = rect;

            int borderWidth = 0;
            // Fractional pen widths are truncated, so a 1.5 pen gives an inset of 1 + FRAME_SIZE =
            // 3.
            if (borderPenInfo != null)
                borderWidth = (int)borderPenInfo.Width;

            Rectangle inner = ThemeHelper.InsetRect(outer, borderWidth + FRAME_SIZE);

            // create shape paths
            DrawingPath pathOuter = ThemeHelper.RoundRect(outer, ThemeHelper.RoundRectLocation.All, CORNER_RADIUS, borderWidth);
            DrawingPath pathInner = ThemeHelper.RoundRect(inner, ThemeHelper.RoundRectLocation.All, CORNER_RADIUS, borderWidth);

            // clip inner rect from outer shape
            pathOuter.AddClippingPath(pathInner, true);

            // Without a brush nothing is drawn, border included.
            if (bgBrush != null)
            {
                // draw shape
                ThemeHelper.DrawShape(drawer, pathOuter, bgBrush, borderPenInfo);
            }
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // Callers get Rectangle.Empty, so no content area is reported inside the ring.
            if (rectType == ThemeRect.Client)
                return Rectangle.Empty;

            return base.GetRect(rectType, rect, borderWidth);
        }
    }
}
