/*
 * Defines a checkmark outline as one closed run of three line entries for the shared path-shape
 * base, and passes all-zero margin fractions to ScaledRect.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
    public class CheckmarkShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Checkmark 1";
            }
        }

        protected override void InitShapeData()
        {
            // Read as x,y pairs, the six points are (0,0.6411), (0.1013,0.4821), (0.3544,0.7188),
            // (0.7815,0.1124), (1,0.2913) and (0.3789,1).
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0f, 0.6411f, 0.1013f, 0.4821f, 0, 0),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.3544f, 0.7188f, 0.7815f, 0.1124f, 0, 0),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, 1f, 0.2913f, 0.3789f, 1f, 0, 0)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            return ScaledRect(rectType, rect, borderWidth, 0, 0, 0, 0);
        }
    }
}
