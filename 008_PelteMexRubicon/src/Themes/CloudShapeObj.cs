/*
 * Builds a cloud outline from eighteen arc entries for the shared path-shape base, and supplies
 * the four margin fractions that GetRect passes to ScaledRect. The first nine entries form one run
 * from Start to Close. The last nine are each tagged Start, so each one begins a figure of its
 * own. Every entry uses 0.4 for both its third and fourth numbers.
 */
using PelteMex.Themes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
    public class CloudShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Cloud";
            }
        }

        protected override void InitShapeData()
        {
            // The second group repeats the first two numbers of the first group entry by entry and
            // in the same order, and differs only in the last two numbers. When moving an arc,
            // keep both groups in step.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.2113f, 0.0071f, 0.4f, 0.4f, 212.7891f, 109.6125f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.5112f, 0.0265f, 0.4f, 0.4f, 224.9994f, 144.9219f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.5924f, 0.2240f, 0.4f, 0.4f, 305.4027f, 98.4934f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.5483f, 0.4303f, 0.4f, 0.4f, 340.2374f, 83.9879f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.4424f, 0.5572f, 0.4f, 0.4f, 15.4119f, 99.8762f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.2237f, 0.589f, 0.4f, 0.4f, 48.2006f, 105.9742f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.0402f, 0.4761f, 0.4f, 0.4f, 89.0165f, 111.5771f), 
                new ThemeShapeData (ShapeCmd.None, ShapeElement.Arc, 0.0102f, 0.2822f, 0.4f, 0.4f, 141.8278f, 75.7227f), 
                new ThemeShapeData (ShapeCmd.Close, ShapeElement.Arc, 0.0420f, 0.0988f, 0.4f, 0.4f, 162.097f, 108.2503f),
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.2113f, 0.0071f, 0.4f, 0.4f, 322.4016f, 12.7422f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.5112f, 0.0265f, 0.4f, 0.4f, 9.9213f, 30.2558f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.5924f, 0.2240f, 0.4f, 0.4f, 43.8961f, 19.3937f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.5483f, 0.4303f, 0.4f, 0.4f, 64.2253f, 31.8442f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.4424f,0.5572f, 0.4f, 0.4f, 115.2881f, 18.5318f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.2237f, 0.5890f, 0.4f, 0.4f, 154.1748f, 25.6573f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.0402f, 0.4761f, 0.4f, 0.4f, 200.5936f, 26.844f), 
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.0102f, 0.2822f, 0.4f, 0.4f, 217.5505f, 41.3723f),
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.0420f, 0.0988f, 0.4f, 0.4f, 270.3473f, 35.7552f)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // All four fractions here are non-zero, unlike the checkmark's, and they are passed
            // straight through.
            return ScaledRect(rectType, rect, borderWidth, 0.18f, 0.14f, 0.15f, 0.22f);
        }
    }
}
