/*
 * Holds two folder outlines for the shared path-shape base, each giving its entry list and the
 * margin fractions for ScaledRect. FolderShapeObj builds one closed run of seven arc entries and
 * then starts two more figures. FolderShape2Obj draws a single closed run that mixes five arcs
 * with one line entry. Neither class overrides drawing, so both rely on the base to turn entries
 * into a path.
 */
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
    public class FolderShapeObj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Folder";
            }
        }

        protected override void InitShapeData()
        {
            // The fourth entry is the only one with a negative last number (-45). The last two
            // entries are each tagged Start and have no Close.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0f, 0.0854f, 0.05f, 0.05f, 180f, 45f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.0854f, 0f, 0.05f, 0.05f, 225f, 45f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.3646f, 0f, 0.05f, 0.05f, 270f, 45f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.4854f, 0.05f, 0.05f, 0.05f, 135f, -45f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.9f, 0.1f, 0.1f, 0.1f, 270f, 90f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.95f, 0.95f, 0.05f, 0.05f, 360f, 90f),
                new ThemeShapeData(ShapeCmd.Close, ShapeElement.Arc, 0f, 0.95f, 0.05f, 0.05f, 90f, 90f),
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.0000f, 0.1500f, 0.1000f, 0.1000f,180.0000f,90.0000f),
                new ThemeShapeData(ShapeCmd.None,ShapeElement.Arc,0.9000f,0.1500f,0.1000f,0.1000f,270.0000f,90.0000f)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // The third fraction, 0.155, is far larger than the other three.
            return ScaledRect(rectType, rect, borderWidth, 0.05f, 0.05f, 0.155f, 0.01f);
        }
    }

    public class FolderShape2Obj : ThemePathShape
    {
        public override string Name
        {
            get
            {
                return "Folder2";
            }
        }

        protected override void InitShapeData()
        {
            // The Line entry at index 2 has both x values at 0.313, so it is a vertical step
            // between the second arc and the wide arc on the right.
            _data = new ThemeShapeData[]
            {
                new ThemeShapeData(ShapeCmd.Start, ShapeElement.Arc, 0.0000f, 0.0000f, 0.1000f, 0.1000f, 180.0000f, 90.0000f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.2130f, 0.0000f, 0.1000f, 0.1000f, 270.0000f, 90.0000f), 
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Line, 0.3130f, 0.0500f, 0.3130f, 0.0840f, 0f, 0f), 
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.9000f, 0.0840f, 0.1000f, 0.1000f, 270.0000f, 90.0000f),
                new ThemeShapeData(ShapeCmd.None, ShapeElement.Arc, 0.9000f, 0.9000f, 0.1000f, 0.1000f, 360.0000f, 90.0000f), 
                new ThemeShapeData(ShapeCmd.Close,ShapeElement.Arc,0.0000f,0.9000f,0.1000f,0.1000f,90.0000f,90.0000f)
            };
        }

        public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            // Only the third fraction is non-zero.
            return ScaledRect(rectType, rect, borderWidth, 0f, 0f, 0.0925f, 0f);
        }
    }
}
