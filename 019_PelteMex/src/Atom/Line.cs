using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    /// <summary>
    /// A straight line drawn corner to corner across its bounding box; SlopeDown chooses which
    /// diagonal.
    /// </summary>
    public class Line : AtomClosed
    {
        #region Field Declarations

        public static string XmlNode_Object = "line";

        private readonly string _currentVersion = "1.0";
        private AtomPropertyDef[] _properties = new AtomPropertyDef[] {new AtomPropertyDef("Hidden", AtomPropertyType.Hidden),
            new AtomPropertyDef("Disabled", AtomPropertyType.Disabled), new AtomPropertyDef("Locked", AtomPropertyType.Locked),
            new AtomPropertyDef("Name", AtomPropertyType.ObjectName), new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor),
            new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth), new AtomPropertyDef("BorderStyle",
                AtomPropertyType.BorderStyle), new AtomPropertyDef("Events", AtomPropertyType.Events)};

        private const float VERTICAL_THRESHOLD = 20.0f;
        private const float HORIZONTAL_THRESHOLD = 0.026f;
        private const int VERTICAL_LINE_THRESHOLD = 10;
        private const int HORIZONTAL_LINE_THRESHOLD = 10;
        private const int _PointCloseEnough = 5;

        bool _ULtoLR;

        #endregion

        #region Properties

        public bool SlopeDown
        {
            get { return _ULtoLR; }
            set { _ULtoLR = value; }
        }

        public override string XmlNode_ObjectProp
        {
            get
            {
                return Line.XmlNode_Object;
            }
        }

        public override string FriendlyObjectName
        {
            get
            {
                return "Line";
            }
        }

        public override ThemeClassType ClassType
        {
            get
            {
                return ThemeClassType.Line;
            }
        }

        /// <summary>
        /// When the box's width or height equals the old border width, that side is treated as the
        /// line's thickness and follows the new width. Width is checked first, so a square box only
        /// changes its width.
        /// </summary>
        public override ThemeIntRef BorderWidth
        {
            get
            {
                return base.BorderWidth;
            }

            set
            {
                int oldWidthOrHeight = _propHelper.BorderWidth.CurVal;
                base.BorderWidth = value;
                Rectangle oldBox = _boundingBox;
                if (oldWidthOrHeight == _boundingBox.Width)
                {
                    _boundingBox = new Rectangle(oldBox.X, oldBox.Y, _propHelper.BorderWidth.CurVal, oldBox.Height);
                }
                else if (oldWidthOrHeight == _boundingBox.Height)
                {
                    _boundingBox = new Rectangle(oldBox.X, oldBox.Y, oldBox.Width, _propHelper.BorderWidth.CurVal);
                }

                // The minimum size follows the border width, so resizing cannot make the box
                // thinner than the stroke.
                _minimumSize = _propHelper.BorderWidth.CurVal;
            }
        }

        public Rectangle LiteralBoundingBox
        {
            set
            {
                BoundingBox = value;
            }
        }

        #endregion

        #region Constructors

        public Line(MainWindow mainWindow)
            : base(mainWindow)
        {
            Capabilities = Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
            // New lines default to running from upper left to lower right.
            _ULtoLR = true;
        }

        public Line(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : this(mainWindow)
        {
            Load(node, bDisplay);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Load must be overriden to support elements of this object
        /// First the base class must be called to load baseclass parameters
        /// Next call System.Xml.XPath.XPathNavigator sel=node.SelectChildren(XPathNodeType.Element); // or node.Select("element") to get children for current node
        /// loop on the result, which is a list of Xml Element subnodes.
        /// check for the existence of parameters
        /// </summary>
        /// <param name="node">A read only pointer to the current element</param>
        /// <param name="bDisplay">Whether file is loaded from display location</param>
        /// <returns>true on completion</returns>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            XPathNodeIterator sel = node.SelectChildren(XPathNodeType.Element);
            while (sel.MoveNext())
            {
                // Child elements are matched ignoring case; unknown children are skipped, and a
                // missing ULtoLR keeps the constructor default of true.
                if (String.Equals(sel.Current.Name, "ULtoLR", StringComparison.OrdinalIgnoreCase))
                {
                    // An unreadable value falls back to false.
                    _ULtoLR = TextConverter.Bool(sel.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
                }
                else if (String.Equals(sel.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(sel.Current, bDisplay);
                }
            }

            return true;
        }

        /// <summary>
        /// Save
        /// Save an object to the passed object's output with formatting that allows it to 
        /// be loaded back in using our standard Load() method.
        /// This method:
        /// 0. Starts the XML element for this object
        /// 1. Writes the intro XML for this element
        /// 2. Calls the base class save method, which will base class save methods along to its base class...
        /// 3. Ends the XML element
        /// </summary>
        /// <param name="outputWriter">the writer for any XML data written by this object or subobjects of this object</param>
        public override void Save(XmlWriter outputWriter)
        {
            // 0.
            outputWriter.WriteStartElement(XmlNode_Object);

            // 1. Intro XML madness
            outputWriter.WriteAttributeString("version", _currentVersion);
            outputWriter.WriteAttributeString(XmlNode_Name, Name);

            //    Save our direction
            outputWriter.WriteStartElement("ULtoLR");
            // bool.ToString writes "True" or "False", which Load reads back through
            // TextConverter.Bool.
            outputWriter.WriteAttributeString(XmlAttr_Value, _ULtoLR.ToString());
            outputWriter.WriteEndElement();

            // 2. Call base class to save parameters and child elements
            base.Save(outputWriter);

            // 3.
            outputWriter.WriteEndElement();     // We are done writing this element... </line>
        }

        /// <summary>
        /// Resize or move to this rectangle.  If the resize flipped the box over one of its edges,
        /// the direction of the line is inverted.
        /// </summary>
        /// <param name="rect">new rectangle</param>
        public override void ResizeBoundingBox(Rectangle rect)
        {
            Rectangle oldRect = BoundingBox;
            BoundingBox = rect;
            // Dragging an edge past the opposite edge mirrors the box on one axis, so the diagonal
            // flips to keep the line's ends on the dragged corners.
            if (NeedsToInvert(oldRect, BoundingBox))
            {
                _ULtoLR = (!_ULtoLR);
            }
        }

        /// <summary>
        /// The two end points of the line in local coordinates.
        /// A thin vertical or horizontal line is centered in its rectangle.
        /// </summary>
        /// <param name="p1">start point</param>
        /// <param name="p2">end point</param>
        public void EndPoints(out Point p1, out Point p2)
        {
            Rectangle localRect = LocalRect;
            p1 = new Point(_ULtoLR ? localRect.Left : localRect.Right, localRect.Top);
            p2 = new Point(_ULtoLR ? localRect.Right : localRect.Left, localRect.Bottom);

            bool bNarrow = localRect.Width <= VERTICAL_LINE_THRESHOLD;
            bool bFlat = localRect.Height <= HORIZONTAL_LINE_THRESHOLD;
            // Centering applies only when exactly one side is at most 10. A box thin in both
            // directions keeps its corner-to-corner end points.
            if ((bNarrow || bFlat) && bNarrow != bFlat)
            {
                if (bNarrow)
                {
                    // For a box with X 0 and width 8, both X values become 4, giving a vertical
                    // line down the middle.
                    p1.X = localRect.X + localRect.Width / 2;
                    p2.X = p1.X;
                    return;
                }

                p1.Y = localRect.Y + localRect.Height / 2;
                p2.Y = p1.Y;
            }
        }

        #endregion
        #region Protected Methods

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // Nothing is copied from a source that is not a Line, including base state.
            if (sourceAtom is Line otherLine)
            {
                base.CopyOrClone(sourceAtom, isCopy, fullCopy);
                _ULtoLR = otherLine._ULtoLR;
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Does a given resize require a transposition?  Given a new rect, see if 
        /// it was formed from a transposition operation.  
        /// </summary>
        /// <param name="oldRect">old rectangle</param>
        /// <param name="newRect">new rectangle</param>
        /// <returns>true if a transposition resulted in the new rect</returns>
        bool NeedsToInvert(Rectangle oldRect,Rectangle newRect)
        {
            bool bLeftToRight = false;
            bool bUpToDown = false;
            // A flip on one axis counts only when the new rect lies wholly past the old edge it
            // crossed, so its far edge meets that edge exactly.
            if (newRect.Left < oldRect.Left && newRect.Right == oldRect.Left)
            {
                bLeftToRight = true;
            }
            else if (newRect.Right > oldRect.Right && newRect.Left == oldRect.Right)
            {
                bLeftToRight = true;
            }

            if (newRect.Top < oldRect.Top && newRect.Bottom == oldRect.Top)
            {
                bUpToDown = true;
            }
            else if (newRect.Bottom > oldRect.Bottom && newRect.Top == oldRect.Bottom)
            {
                bUpToDown = true;
            }

            // Returns true only when exactly one axis flipped. Flipping both axes keeps the same
            // diagonal, so the direction stays the same.
            return ((bLeftToRight || bUpToDown) && bLeftToRight != bUpToDown);
        }

        /// <summary>
        /// Hit test this atom object.  p is an x/y in the parents client space.
        /// If it's our rectangle area, then we need to hit test our contents rectangle
        /// If we are passive, then pass this onto the next object (return false)
        /// </summary>
        /// <param name="point">A point in local coordinates</param>
        /// <returns>true if the point is in our structure</returns>
        public override bool ContainsLocalPoint(Point point)
        {
            // For a box at most 2 wide, the hit area is widened by 2 on the left and 3 on the
            // right. The slender checks use the local rectangle as is and come before the base test.
            if (_boundingBox.Width <= 2.5f)
            {
                // Slender vertical line.  Hit test with a coarse slop factor on X and a fine slop factor on Y
                Rectangle hitRect = LocalRect;
                hitRect.X -= 2;
                hitRect.Width += 5;
                return hitRect.Contains(point);
            }

            else if (_boundingBox.Height <= 2.5f)
            {
                // Slender horizontal line.  Hit test with a coarse slop factor on Y and a fine slop factor on X
                Rectangle hitRect = LocalRect;
                hitRect.Y -= 2;
                hitRect.Height += 5;
                return hitRect.Contains(point);
            }

            // The remaining steps run only for points inside the box itself.
            if (base.ContainsLocalPoint(point) == false)    // Did I get a hit in my rect?
            {
                return false;
            }

            // A selected line accepts any point in its box, so handles anywhere on it can be
            // grabbed.
            if (this.Selected)
            {
                return true;
            }

            EndPoints(out var p1, out var p2);

            // Hit testing a line is so painful...
            float prevY = YGivenLineX(p1, p2, point.X);
            // The -1 result can also be a real Y of -1. Either way the test then falls through and
            // accepts any point in the box.
            if (prevY == -1)    // Vertical line (avoids division by 0 later)
            {
                prevY = point.Y;
            }

            // A hit means the point lies within 5 pixels vertically of the line at that X.
            return Within(prevY, point.Y, _PointCloseEnough);
        }

        bool Within(float v1,float v2,float dist)
        {
            return Math.Abs(v1 - v2) <= dist;
        }

        /// <summary>
        /// Straightline equation - Given slope and point, we can find x or y value of line.
        /// (y -Y1)/(x -X1) = m        (m = slope)
        /// 
        /// WE WANT to provide an X and determine the Y.
        /// y = Y1 + m * (x-X1)
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="x"></param>
        /// <returns>-1 on vertical line, else point</returns>
        private float YGivenLineX(Point p1,Point p2,float x)
        {
            // Equal X values would divide by zero, so -1 marks a vertical line.
            if (p2.X - p1.X == 0)
            {
                return -1;
            }

            if (p2.Y - p1.Y == 0)
            {
                return p1.Y;
            }

            // The cast makes the division floating point. From (0,0) to (10,5), m is 0.5, and x =
            // 4 gives y = 2.
            float m = (p2.Y - p1.Y) / (((float)p2.X - (float)p1.X));
            return p1.Y + m * (x - p1.X);
        }

        #endregion
        #region Public Methods
        
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            return _properties;
        }

        #endregion
    }
}
