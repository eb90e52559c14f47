/*
 * Draws a bevelled rectangle in four steps. It fills an inner rectangle with the background brush,
 * adds a lighter band along the top and left and a darker band along the bottom and right, then
 * draws the border. The three region arrays built in the constructor feed the fills through
 * CreatePath. _min and _max place the inner rectangle and are reused by GetRect for the client
 * inset.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Themes
{
    public class RectangleChiseledEdgeObj : ThemePathShape
    {
        private ThemeShapeData[] _innerRect;
        private ThemeShapeData[] _lightRgn;
        private ThemeShapeData[] _darkRgn;

        public override string Name
        {
            get
            {
                return "Rectangle Chiseled Edge";
            }
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so the arrays built there see 0.1
        /// and 0.9. Nothing else assigns these fields.
        /// </summary>
        private float _min = 0.1f;
        private float _max = 0.9f;

        public RectangleChiseledEdgeObj()
        {
            _innerRect = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, _min, _min, _max, _min, 0, 0),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, _max, _max, _min, _max, 0, 0)
            };

            // Read as x,y pairs, the points are outer top-left and top-right, then inner
            // top-right, top-left and bottom-left, then outer bottom-left. Together they form a
            // band over the top and left edges.
            _lightRgn = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Line, 0f, 0f, 1f, 0f, 0, 0),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Line, _max, _min, _min, _min, 0, 0),
                new ThemeShapeData(ShapeCmd.Close, ShapeElement.Line, _min, _max, 0, 1, 0, 0)
            };

            // This is the mirror band: outer top-right, bottom-right and bottom-left, then inner
            // bottom-left, bottom-right and top-right.
            _darkRgn = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Line, 1f, 0f, 1f, 1f, 0, 0),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Line, 0, 1, _min, _max, 0, 0),
                new ThemeShapeData(ShapeCmd.Close, ShapeElement.Line, _max, _max, _max, _min, 0, 0)
            };
        }

        protected override void InitShapeData()
        {
            // Two closed rectangles, outer then inner, followed by four single Start entries that
            // join each outer corner to the matching inner corner.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0f, 0f, 1f, 0f, 0, 0),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, 1f, 1f, 0f, 1f, 0, 0),
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, _min, _min, _max, _min, 0, 0),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, _max, _max, _min, _max, 0, 0),
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0f, 0f, _min, _min, 0, 0),
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 1f, 0f, _max, _min, 0, 0),
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0, 1, _min, _max, 0, 0),
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 1, 1, _max, _max, 0, 0)
            };
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            Brush brush = null;
            Pen pen = null;

            ThemeHelper.GetBrushAndPen(rect, props, overrideProps, state, out brush, out pen);

            int borderWidth = 0;
            // The width is truncated, so a 1.5 pen counts as 1.
            if (pen != null)
            {
                borderWidth = (int)pen.Width;
            }

            if (brush != null)
            {
                // draw inner rect with bg color
                drawer.DrawPath(CreatePath(_innerRect, rect, borderWidth), brush);

                // compute light and dark colors
                ColorHSL bg = new ColorHSL(IThemeHelper.StateColor(props != null ? props.GetBgColor(overrideProps) : Color.White, state));
                // bg falls back to white when props is null. color is constructed from bg before
                // bg.L is raised below.
                ColorHSL color = new ColorHSL(bg);

                // Lightness moves 0.1 up for light and 0.1 down for dark, clamped to 0..1. L 0.5
                // gives 0.6 and 0.4; L 0.95 gives 1 and 0.85.
                if (bg.L < 0.9f)
                    bg.L += 0.1f;
                else
                    bg.L = 1f;

                Color light = bg.ToColor();

                if (color.L > 0.1f)
                    color.L -= 0.1f;
                else
                    color.L = 0f;

                Color dark = color.ToColor();

                // draw regions
                drawer.DrawPath(CreatePath(_lightRgn, rect, borderWidth), new Brush(light));
                // Both bands are drawn over the inner fill. With a null brush, none of the three
                // fills happens.
                drawer.DrawPath(CreatePath(_darkRgn, rect, borderWidth), new Brush(dark));
            }

            // draw border
            DrawingPath path = CreatePath(rect, borderWidth);
            // The border is drawn whether or not a brush exists, but only for a pen with positive
            // width and a color other than Color.Transparent.
            if (pen != null && pen.Width > 0f && pen.Color != Color.Transparent)
                ThemeHelper.DrawBorder(drawer, path, pen);
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // The inset adds 10% of each dimension, truncated. A 200x100 rect with borderWidth 1
            // is inset by 21 horizontally and 11 vertically.
            if (rectType == ThemeRect.Client)
                return ThemeHelper.InsetRect(rect, new Size(borderWidth + (int)(rect.Width * _min), borderWidth + (int)(rect.Height * _min)));

            return base.GetRect(rectType, rect, borderWidth);
        }
    }
}
