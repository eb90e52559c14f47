using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Hexagon with points at the left and right middles and flat top and bottom edges at a quarter
    /// and three quarters of the width.
    /// </summary>
    public class HexagonShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Hexagon";
            }
        }

        protected override void InitShapeData()
        {
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Line, 0f, 0.5f, 0.25f, 0f, 0f, 0f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Line, 0.75f, 0f, 1f, 0.5f, 0f, 0f),
                new ThemeShapeData(ShapeCmd.Close, ShapeElement.Line, 0.75f, 1f, 0.25f, 1f, 0f, 0f)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // Equal 0.18 sides keep content clear of the slanted edges. The top and bottom
            // fractions are 0.15.
            return ScaledRect(rectType, rect, borderWidth, 0.18f, 0.18f, 0.15f, 0.15f);
        }
    }
}
