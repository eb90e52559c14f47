/*
 * Outlines a speech bubble for the shared path-shape base, using three arc entries that form one
 * closed run. The margin fractions passed to ScaledRect have a fourth value, 0.33, that is much
 * larger than the rest.
 */
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Themes
{
    public class SpeechBubbleShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Speech Bubble 1";
            }
        }

        protected override void InitShapeData()
        {
            // The first two entries start at negative x values, and the second has a negative last
            // number. The third entry's third and fourth numbers are 1 and 0.8.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData (ShapeCmd.Start, ShapeElement.Arc, -0.1188f, 0.3660f, 0.6452f, 0.6452f, 20.2009f, 54.6686f),
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, -0.1308f, 0.6087f, 0.4752f, 0.4752f, 40.3168f, -57.1755f),
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Arc, 0.0000f, 0.0000f, 1.0000f, 0.8000f, 113.7203f, 335.3438f )
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            return ScaledRect(rectType, rect, borderWidth, 0.14f, 0.14f, 0.13f, 0.33f);
        }
    }
}
