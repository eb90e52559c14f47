/*
 * Describes a twelve-spike burst as one closed run of twelve line entries for the shared
 * path-shape base, and passes four margin fractions to ScaledRect. Every coordinate lies between 0
 * and 1, and the last two numbers of each entry are zero, as in the other line-based shapes.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes
{
    public class Explosion1ShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Explosion 1";
            }
        }

        protected override void InitShapeData()
        {
            // Read as x,y pairs, each entry holds an outer tip followed by the inner notch after
            // it, for example (0.66,0) then (0.65,0.24). Editing one spike means changing both
            // halves of its entry.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Line, 0.66f, 0f, 0.65f, 0.24f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.84f, 0.21f, 0.77f, 0.34f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.97f, 0.37f, 0.81f, 0.48f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 1f, 0.61f, 0.77f, 0.6f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.83f, 0.83f, 0.65f, 0.66f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.61f, 0.9f, 0.49f, 0.69f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.39f, 1f, 0.36f, 0.72f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.22f, 0.81f, 0.26f, 0.64f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.01f, 0.67f, 0.17f, 0.54f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0f, 0.4f, 0.22f, 0.35f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Line, 0.02f, 0.11f, 0.33f, 0.29f , 0f, 0f),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Line, 0.39f, 0.11f, 0.5f, 0.27f , 0f, 0f)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            return ScaledRect(rectType, rect, borderWidth, 0.23f, 0.24f, 0.30f, 0.37f);
        }
    }
}
