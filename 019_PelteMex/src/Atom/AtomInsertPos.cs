/*
 * Holds an insertion point for an atom as X, Y and a Z order, built from coordinates, a point or
 * an existing atom, and compares positions by value.
 */
namespace PelteMex.Atom
{
    public class AtomInsertPos
    {
        public AtomInsertPos()
        {
        }

        public AtomInsertPos(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Defaults Z to 100000, the same value used when no atom is given.
        /// </summary>
        public AtomInsertPos(int x, int y)
            : this(x, y, 100000)
        {
        }

        public AtomInsertPos(System.Drawing.Point pos, int z)
        {
            X = pos.X;
            Y = pos.Y;
            Z = z;
        }

        /// <summary>
        /// Reads atom.Parent while evaluating the arguments, so a null atom throws here before the
        /// two-argument constructor can handle it.
        /// </summary>
        public AtomInsertPos(Atom atom)
            : this(atom, atom.Parent)
        {
        }

        /// <summary>
        /// For a null atom, X and Y stay 0 and Z becomes 100000. Otherwise a grid-layout parent
        /// yields the atom's grid cell and any other parent yields its bounding box corner, so the
        /// units of X and Y depend on the parent's layout.
        /// </summary>
        public AtomInsertPos(Atom atom, AtomOpen parent)
        {
            if (atom == null)
            {
                Z = 100000;
            }
            else
            {
                if (parent != null && parent.LayoutType == AtomLayoutType.Grid)
                {
                    X = atom.GridLocation.X;
                    Y = atom.GridLocation.Y;
                }
                else
                {
                    X = atom.BoundingBox.X;
                    Y = atom.BoundingBox.Y;
                }

                Z = atom.ZOrder;
            }
        }

        /// <summary>
        /// Row and Col simply read Y and X, and they are cell indices only when the position came
        /// from a grid parent.
        /// </summary>
        public int Row
        {
            get { return Y; }
        }

        public int Col
        {
            get { return X; }
        }

        public System.Drawing.Point Position
        {
            get { return new System.Drawing.Point(X, Y); }
        }

        public int X;
        public int Y;
        public int Z;

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null; otherwise X, Y and Z must all
        /// match. The "is null" tests avoid calling this operator recursively.
        /// </summary>
        public static bool operator ==(AtomInsertPos pos1, AtomInsertPos pos2)
        {
            bool pos1IsNull = pos1 is null;
            bool pos2IsNull = pos2 is null;

            if (pos1IsNull && pos2IsNull)
            {
                return true;
            }

            if ((pos1IsNull && !pos2IsNull) || (!pos1IsNull && pos2IsNull))
            {
                return false;
            }

            return
                pos1.X == pos2.X &&
                pos1.Y == pos2.Y &&
                pos1.Z == pos2.Z;
        }

        public static bool operator !=(AtomInsertPos pos1, AtomInsertPos pos2)
        {
            return !(pos1 == pos2);
        }
    }
}
