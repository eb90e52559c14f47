/*
 * Rounds integer coordinates onto a grid of a given spacing and applies that to Point and
 * Rectangle values, which are passed by ref because they are structs. Every overload goes through
 * the int SnapToGrid, whose three modes differ only in how the division rounds.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Design
{
    public static class DesignSnap
    {
        /// <summary>
        /// snap must be nonzero, because the first two modes use integer division. With snap 10, a
        /// value of 13 gives 10 in TopRight, 20 in BottomLeft and 10 in Nearest, while 15 gives 20
        /// in Nearest.
        /// </summary>
        public static int SnapToGrid(int value, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            // Integer division and the int cast both truncate toward zero, so a negative value is
            // first shifted down by half a step. With snap 10, -13 becomes -18, and Nearest then
            // yields -10.
            if (value < 0)
            {
                value -= (snap / 2);
            }

            switch (type)
            {
                case DesignSnapType.TopRight:
                    return snap * (value / snap);

                case DesignSnapType.BottomLeft:
                    return snap * ((value + snap - 1) / snap);
                
                case DesignSnapType.Nearest:
                default:
                    return snap * (int)((value + (snap / 2.0)) / snap);
            }
        }

        public static void SnapToGrid(ref Point point, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            point.X=SnapToGrid(point.X, snap, type);
            point.Y=SnapToGrid(point.Y, snap, type);
        }

        /// <summary>
        /// Only the position moves; Width and Height are left as they were.
        /// </summary>
        public static void SnapToGrid(ref Rectangle rect, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            rect.X=SnapToGrid(rect.X, snap, type);
            rect.Y=SnapToGrid(rect.Y, snap, type);
        }

        /// <summary>
        /// The position goes to the nearest grid line and the size is rounded up, so a width of 21
        /// with snap 10 becomes 30.
        /// </summary>
        public static void SnapAndSizeToGrid(ref Rectangle rect, int snap)
        {
            rect.X = SnapToGrid(rect.X, snap);
            rect.Y = SnapToGrid(rect.Y, snap);
            rect.Width = SnapToGrid(rect.Width, snap, DesignSnapType.BottomLeft);
            rect.Height = SnapToGrid(rect.Height, snap, DesignSnapType.BottomLeft);
        }

        public static void ExpandToGrid(ref Rectangle rect, int snap)
        {
            // rectOriginal keeps the old edges, because Right is X + Width and reading it after X
            // changes would give a different value. With X 13, Width 10 and snap 10, X becomes 10
            // and Right 23 rounds up to 30, so Width 20 still covers the original area.
            Rectangle rectOriginal=rect;

            rect.X = SnapToGrid(rect.X, snap, DesignSnapType.TopRight);
            rect.Y = SnapToGrid(rect.Y, snap, DesignSnapType.TopRight);
            rect.Width = SnapToGrid(rectOriginal.Right, snap, DesignSnapType.BottomLeft) - rect.X;
            rect.Height = SnapToGrid(rectOriginal.Bottom, snap, DesignSnapType.BottomLeft) - rect.Y;
        }
    }
}
