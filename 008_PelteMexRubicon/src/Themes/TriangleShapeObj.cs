/*
 * Defines a triangle as one closed run of two line entries, and passes margin fractions to
 * ScaledRect, the fourth of them zero.
 */
using PelteMex.Themes;
using System.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes
{
    public class TriangleShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Triangle";
            }
        }

        protected override void InitShapeData()
        {
            // Read as x,y pairs, the points are (0,1), (0.5,0) and (1,1), then back to (0,1).
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0f, 1f, 0.5f, 0f, 0, 0),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, 1f, 1f, 0f, 1f, 0, 0)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            return ScaledRect(rectType, rect, borderWidth, 0.27f, 0.27f, 0.46f, 0.00f);
        }
    }
}
