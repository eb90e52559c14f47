/*
 * Draws a rounded frame: an inner rounded rectangle is clipped out of the outer one, leaving a
 * solid TITLE_SIZE strip along the bottom edge. GetRect reports that bottom strip as the client
 * rectangle and defers to the base for every other kind.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
    public class Frame1ShapeObj : ThemeShape
    {
        const int TITLE_SIZE = 25;
        const int FRAME_SIZE = 2;
        const int CORNER_RADIUS = 6;

        public override string Name
        {
            get
            {
                return "Frame 1";
            }
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, Brush bgBrush, Pen borderPenInfo)
        {
            Rectangle outer = rect;

            int borderWidth = 0;
            // The pen width is truncated to an int, so 2.7 becomes 2. With no pen, the inner
            // rectangle is inset by FRAME_SIZE alone.
            if (borderPenInfo != null)
                borderWidth = (int)borderPenInfo.Width;

            Rectangle inner = rect;
            // Shrinking only Height keeps the top edge, so the removed strip is at the bottom. For
            // the same reason, the inner path rounds only its top corners.
            inner.Height -= TITLE_SIZE;

            inner = ThemeHelper.InsetRect(inner, borderWidth + FRAME_SIZE);

            // create shape paths
            DrawingPath pathOuter = ThemeHelper.RoundRect(outer, ThemeHelper.RoundRectLocation.All, CORNER_RADIUS, borderWidth);
            DrawingPath pathInner = ThemeHelper.RoundRect(inner, ThemeHelper.RoundRectLocation.Top, CORNER_RADIUS, borderWidth);

            // clip inner rect from outer shape
            pathOuter.AddClippingPath(pathInner, true);

            // With a null brush nothing is drawn, not even the border, although both paths were
            // already built.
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
                // For a 200x100 rect at the origin with borderWidth 1, this starts as (0, 74, 200,
                // 25) before InsetRect.
                Rectangle title = new Rectangle(rect.X, rect.Bottom - TITLE_SIZE - borderWidth, rect.Width, TITLE_SIZE);
                title = ThemeHelper.InsetRect(title, new Size(borderWidth, borderWidth));
                return title;
            }

            return base.GetRect(rectType, rect, borderWidth);
        }
    }
}
