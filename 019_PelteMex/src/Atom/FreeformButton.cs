using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Themes;
using String = System.String;

namespace PelteMex.Atom
{
    /// <summary>
	/// The Button class
	/// </summary>
	public class FreeformButton : Button
    {
        #region Private Fields

        private readonly String _currentVersion = "1.0";
        #endregion

        public override String FriendlyObjectName
        {
			get { return "Freeform Button"; }
        }

		#region Public Properties

		public override String XmlNode_ObjectProp
        {
            get { return XmlNode_Object; }
        }

		protected VertexArray _vertexArray;

		public new ThemeIntRef BorderWidth
		{
			get
			{ 
				return _propHelper.BorderWidth; 
			}
			set
			{
				// No checking of themeness is needed because setting BorderWidth will trigger checking
				// of themeness on other border properties that use the AlwaysSolidBorder property.
				base.BorderWidth = value;
				SetClipRegion();
			}
		}

		public VertexArray VertexArray
		{
			get
			{
				return _vertexArray;
			}
		}
		#endregion

		#region Constructors

		public FreeformButton(MainWindow mainWindow): base(mainWindow)
		{
			_centerUsageCount = true;
		}

		public FreeformButton(MainWindow mainWindow, Color bodyColor, Color borderColor, int borderThickness, Rectangle rect): this(mainWindow)
		{
			_boundingBox = rect;
		}

        public FreeformButton(MainWindow mainWindow, XPathNavigator node, Boolean bDisplay): this(mainWindow)
        {
            Load(node, bDisplay);
        }

		#endregion

		public static String XmlNode_Object = "freeformButton";

		#region Public Methods

		public void SetVerticies(VertexArray vertList)
		{
			_vertexArray = vertList;
			SetClipRegion();
		}
		#endregion

		#region AtomIO

		/// <summary>
		/// Load the button's contents from a navigator
		/// </summary>
		public override Boolean Load(XPathNavigator node, Boolean bDisplay)
        {
            // Child elements are matched by name without regard to case and in document order, so
            // the vertex list and the base button block may appear in either order. Unknown
            // elements are skipped.
            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				if (String.Equals(iter.Current.Name, "vertexList", StringComparison.OrdinalIgnoreCase)) // Vertex list
				{
					LoadVertexList(iter);
				}
				else if (String.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase)) // AtomButton
				{
					base.Load(iter.Current, bDisplay);
				}
			}

			// The clip region is rebuilt once, after both the vertices and the base properties
			// have been read, so the cached render reflects the combined result.
			SetClipRegion();
			return true;
        }

        public override void Save(XmlWriter outputWriter)
        {
            outputWriter.WriteStartElement(XmlNode_Object);
            outputWriter.WriteAttributeString("version", _currentVersion);
		    outputWriter.WriteAttributeString(XmlNode_Name, Name);

            base.Save(outputWriter);

			// Write vertex array
			if (_vertexArray != null)
			{
                outputWriter.WriteStartElement("vertexList");
                // The count attribute caps how many children LoadVertexList reads, so it must
                // equal the number of vertex elements written below.
                outputWriter.WriteAttributeString("count", _vertexArray.Length.ToString(CultureInfo.InvariantCulture));

                for (int i = 0; i < _vertexArray.Length; i++)
                {
                    outputWriter.WriteStartElement("vertex");
					outputWriter.WriteAttributeString("X", _vertexArray[i].X.ToString(CultureInfo.InvariantCulture));
					outputWriter.WriteAttributeString("Y", _vertexArray[i].Y.ToString(CultureInfo.InvariantCulture));
					// The point type is written so LoadVertexList can restore it.
					outputWriter.WriteAttributeString(XmlAttr_Type, _vertexArray.TypeAt(i).ToString());
                    outputWriter.WriteEndElement();
                }

                outputWriter.WriteEndElement();
			}

            outputWriter.WriteEndElement();
        }

		protected override void CopyOrClone(Atom sourceAtom, Boolean isCopy, Boolean fullCopy)
		{
            FreeformButton sourceButton = sourceAtom as FreeformButton;
            // A source of any other type copies nothing, not even the base properties.
            if (sourceButton == null)
            {
                return;
            }

		    base.CopyOrClone(sourceAtom, isCopy, fullCopy);

			// An empty or null source array leaves this button's existing vertices in place
			// instead of clearing them.
			if (sourceButton._vertexArray != null && sourceButton._vertexArray.Length > 0)
			{
				_vertexArray = (VertexArray)(sourceButton._vertexArray).Clone();
			}
			
			AtomRenderer.InvalidateCache();
		}

	    public override Boolean ContainsLocalPoint(Point point)
		{
			// A selected button is hit-tested against the base shape so it can still be grabbed.
			// Otherwise only the renderer's custom shape counts, and a null answer from it means a
			// miss.
			if (Selected) // Always allow selection
			{
				return base.ContainsLocalPoint(point);			
			}

			return AtomRenderer.CustomContainsLocalPoint(point) ?? false;
		}

		public override Boolean IntersectsWithScreenRect(Rectangle rect)
		{
			// A null result from the renderer is treated as no intersection.
			return AtomRenderer.CustomIntersectsWithScreenRect(rect) ?? false;
		}

		public override void OnTransformChanged(AtomTransformType type)
		{
			// The cache is invalidated before the base class handles the transform, so anything
			// the base triggers sees a stale cache flagged for rebuild.
			SetClipRegion();
			base.OnTransformChanged(type);
		}
			
		private void SetClipRegion()
		{
			AtomRenderer.InvalidateCache();
		}

		private void LoadVertexList(XPathNodeIterator nodeIter)
		{
			// A missing or unparsable count falls back to 0, which makes the loop below read no
			// vertices and leaves an empty array.
			Int32 count = TextConverter.Int(nodeIter.Current.GetAttribute("count", String.Empty), 0);

			List<VertexArrayItem> list = new List<VertexArrayItem>();
			Single x, y;
			AtomPathPointType type;

            XPathNodeIterator iter = nodeIter.Current.SelectChildren(XPathNodeType.Element);
			int i = 0;
			while (iter.MoveNext())
			{
				// The count limits every child element, not only vertex elements. For example,
				// with count=2 and children "foo, vertex, vertex", one vertex is read.
				if (i >= count)
				{
					break;
				}

                if (String.Equals(iter.Current.Name, "vertex", StringComparison.OrdinalIgnoreCase))
                {
					// Unparsable coordinates become 0 rather than failing the load.
					x = TextConverter.Float(iter.Current.GetAttribute("X", String.Empty), 0);
					y = TextConverter.Float(iter.Current.GetAttribute("Y", String.Empty), 0);
					if (!Enum.TryParse(iter.Current.GetAttribute(XmlAttr_Type, String.Empty), out type))
					{
						type = AtomPathPointType.Line;
					}
					list.Add(new VertexArrayItem(x, y, type));
				}

				i++;
			}

			if (_vertexArray == null)
			{
				// An existing array is reused and its contents are replaced wholesale by SetArray.
				_vertexArray = new VertexArray();
			}

			_vertexArray.SetArray(list);
        }
        #endregion

        /// <summary>
		/// Get the property enumerator for this object
		/// </summary>
		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			// Background images, shape and clipping are removed from the inherited property list,
			// since the outline comes from the vertex list.
			return base.GetPropertyEnumerator().Where(p => p.PropertyName != "BkgImage" && p.PropertyName != "BkgImageHot" 
				&& p.PropertyName != "BkgImagePressed" && p.PropertyName != "BkgImageWrap" 
				&& p.PropertyName != "Shape" && p.PropertyName != "ClipContent");
		}

    }

    public class FreeformHotspot : FreeformButton
    { 
        private readonly String _currentVersion = "1.0";
		private AtomPropertyDef[] _properties = new AtomPropertyDef[] 
		{
			new AtomPropertyDef("Disabled", AtomPropertyType.Disabled),
			new AtomPropertyDef("Scannable", AtomPropertyType.Scannable),
			new AtomPropertyDef("Name", AtomPropertyType.ObjectName),
			new AtomPropertyDef("Events", AtomPropertyType.Events), 
			new AtomPropertyDef("AudioCue", AtomPropertyType.Generic),
			new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment),
			new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment)
		};

        #region Constructors

        public FreeformHotspot(MainWindow mainWindow): base(mainWindow, Color.Transparent, Color.Transparent, 0, new Rectangle())
		{
            Init();
		}

		#endregion

        public override String FriendlyObjectName
        {
			get { return "Freeform Hot Spot"; }
        }

		#region Implementation

        private void Init()
        {
            Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;        
        }

		#endregion
		#region AtomIO

		/// <summary>
		/// Load the button's contents from a navigator
		/// </summary>
        public override Boolean Load(XPathNavigator node, Boolean bDisplay)
        {
            // The version is read but not used, so every version loads the same way.
            node.GetAttribute("version", String.Empty);

            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				// Only the nested freeformButton element is read. A hotspot's own name and
				// properties come from that block, which FreeformButton.Save writes inside
				// FreeformHotspot.
				if (String.Equals(iter.Current.Name, "freeformButton", StringComparison.OrdinalIgnoreCase)) // AtomButton
				{
					base.Load(iter.Current, bDisplay);
				}
			}

			return true;
        }

        public override void Save(XmlWriter outputWriter)
        {
            outputWriter.WriteStartElement("FreeformHotspot");
            outputWriter.WriteAttributeString("version", _currentVersion);

            base.Save(outputWriter);

            outputWriter.WriteEndElement();
        }

		protected override void CopyOrClone(Atom sourceAtom, Boolean isCopy, Boolean fullCopy)
		{
			// A non-hotspot source is ignored entirely, so copying from a plain FreeformButton
			// changes nothing.
			if (!(sourceAtom is FreeformHotspot))
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
		}
		#endregion

		/// <summary>
		/// Get the property enumerator for this object
		/// </summary>
		public override System.Collections.Generic.IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			// This fixed list replaces the inherited one entirely, so no appearance properties are
			// offered for a hotspot.
			return _properties;
		}
    }

	/// <summary>
	/// Class that defines the various components of our vertex array list
	/// </summary>
    public class VertexArrayItem
    {
		/// <summary>The x value of a vertex</summary>
		public Single X;
		/// <summary>The y value of a vertex</summary>
		public Single Y;
		/// <summary>The type of path this vertex makes, whether it's a line or a curve</summary>
		public AtomPathPointType Type;
		
		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="x">The x value of the vertex</param>
		/// <param name="y">The y value of the vertex</param>
		/// <param name="type">The type of path this vertex is - line or curve</param>
		public VertexArrayItem(Single x, Single y, AtomPathPointType type)
		{
			X = x;
			Y = y;
			Type = type;
    }
    }

    /// <summary>
    /// Defines a wrapper arround the vertex and type struct array
    /// </summary>
    public class VertexArray: ICloneable
	{
        private const Single _minReductionDistance = 0.5F;

        #region Vars

        private PointF[] _verticies;
	    private Byte[] _pathPointTypes;
		private RectangleF _boundingBox;

        #endregion

        #region Accessors

        public PointF[] Verticies
		{
			get { return _verticies; }
		}
		public Byte[] PathPointTypes
		{
			get { return _pathPointTypes; }
		}
		public Int32 Length
		{
			// A null vertex array reports a length of 0. Members that index _verticies directly
			// still require SetArray to have been called first.
			get { return (_verticies == null) ? 0 : _verticies.Length; }
		}
		public RectangleF BoundingBox
		{
			get { return _boundingBox; }
		}

		public PointF this[Int32 i]
		{
			get { return _verticies[i]; }
			set { SetVertex(i, value); }
		}
		#endregion

		#region ICloneable

		/// <summary>
		/// Creates a copy of the VertexArray
		/// </summary>
		/// <returns>A copy of the VertexArray</returns>
		public Object Clone()
		{
			var newVertexArray = new VertexArray();
			// Both arrays are copied, so editing the clone leaves the source untouched. This
			// throws if either array is still null.
			newVertexArray.SetArray((PointF[])_verticies.Clone(), (Byte[])_pathPointTypes.Clone());
			return newVertexArray;
		}

        #endregion
        #region Methods

		public void SetArray(PointF[] newArray, Byte[] newPointTypes)
		{
			// Points and types must stay the same length, because every edit indexes both arrays
			// by the same position.
			if (newArray.Length != newPointTypes.Length)
			{
				throw new Exception("point and point type count mismatch in SetArray");
			}

			// The caller's arrays are stored directly, not copied, so later changes to them alter
			// this instance, and its bounding box is not recomputed.
			_verticies = newArray;
			_pathPointTypes = newPointTypes;
			Update();
		}

		public void SetArray(List<VertexArrayItem> vertList)
		{
			int count = vertList.Count;
			PointF[] pointList = new PointF[count];
			Byte[] pathTypeList = new Byte[count];

			for (int i = 0; i < count; i++)
			{
				VertexArrayItem item = vertList[i];
				pointList[i] = new PointF(item.X, item.Y);
				pathTypeList[i] = (Byte)item.Type;
			}

			SetArray(pointList, pathTypeList);
		}

        public void SetVertex(Int32 index, PointF point)
        {
			// Indexes outside the array throw, and the bounding box is recomputed after every
			// single point change.
			_verticies.SetValue(point, index);
            Update();
		}

        /// <summary>
		/// Remove a vertex
        /// </summary>
		/// <param name="index">Vertex index to remove</param>
        public void Remove(Int32 index)
        {
			// An empty or null array is left as is. Out-of-range indexes are clamped, so
			// Remove(-1) drops the first vertex and Remove(99) drops the last.
			if (Length <= 0)
			{
				return;
			}

			// Clamp the index

			if (index < 0)
			{
				index = 0;
			}
			
			if (index >= Length)
			{
				index = Length - 1;
			}

			PointF[] newArray = new PointF[Length - 1];
			Byte[] newTypeArray = new Byte[Length - 1];

			for (Int32 i = 0; i < Length - 1; i++)
			{
				// Elements at or after the removed index shift down by one. For example, removing
				// index 1 from [a,b,c] gives [a,c].
				newArray.SetValue(_verticies[i + ((i >= index) ? 1 : 0)], i);
				newTypeArray.SetValue(_pathPointTypes[i + ((i >= index) ? 1 : 0)], i);
			}

			SetArray(newArray, newTypeArray);
        }

		/// <summary>
		/// Add a vertex at the end of the list
		/// </summary>
		/// <param name="point">Where to add the vertex</param>
		public void Add(PointF point)
		{
			Add(point, AtomPathPointType.Line);
		}

		/// <summary>
		/// Add a vertex at the end of the list
		/// </summary>
		/// <param name="point">Where to add the vertex</param>
		/// <param name="type">The object type to associate with this vertex</param>
		public void Add(PointF point, AtomPathPointType type)
		{
			if (Length > 0)
			{
				InsertVertexAfter(Length - 1, point, type);
				return;
			}

			PointF[] newArray = new PointF[1];
			Byte[] newTypeArray = new Byte[1];

			newArray.SetValue(point, 0);
			// The first vertex's type is stored from PathFillMode.Alternate rather than from the
			// type argument.
			newTypeArray.SetValue((Byte)PathFillMode.Alternate, 0);
			SetArray(newArray, newTypeArray);
		}

        /// <summary>
		/// Add a vertex after the specified index
        /// </summary>
        /// <param name="index">Index after which to insert the new point</param>
        /// <param name="point">Vertex to add to the list</param>
        public void InsertVertexAfter(Int32 index, PointF point, AtomPathPointType type)
        {
			// A negative index inserts at the front.
			if (index < 0)
			{
				InsertVertexBefore(0, point, type);
				return;
			}

			// An index at or past the end is sent to Add, which appends.
			if ((Length == 0) || (index >= Length))
			{
				Add(point, type);
				return;
			}

			PointF[] newArray = new PointF[Length + 1];
			Byte[] newTypeArray = new Byte[Length + 1];

			for (Int32 i = 0; i <= index; i++)
			{
				newArray.SetValue(_verticies[i], i);
				newTypeArray.SetValue(_pathPointTypes[i], i);
			}

			newArray.SetValue(point, index + 1);
			newTypeArray.SetValue((Byte)type, index + 1);

			for (Int32 i = index + 1; i < Length; i++)
			{
				newArray.SetValue(_verticies[i], i + 1);
				newTypeArray.SetValue(_pathPointTypes[i], i + 1);
			}

			SetArray(newArray, newTypeArray);
        }

		/// <summary>
		/// Add a vertex before the specified index
		/// </summary>
		/// <param name="index">Index before which to insert the new point</param>
		/// <param name="point">Vertex to add to the list</param>
		public void InsertVertexBefore(Int32 index, PointF point, AtomPathPointType type)
		{
			// Negative indexes are clamped to 0 here, and the recursive call then takes the normal
			// path.
			if (index < 0)
			{
				InsertVertexBefore(0, point, type);
				return;
			}

			// index == Length passes through and appends via the second loop, which then runs zero
			// times.
			if ((Length == 0) || (index > Length))
			{
				Add(point, type);
				return;
			}

			PointF[] newArray = new PointF[Length + 1];
			Byte[] newTypeArray = new Byte[Length + 1];

			for (Int32 i = 0; i < index; i++)
			{
				newArray.SetValue(_verticies[i], i);
				newTypeArray.SetValue(_pathPointTypes[i], i);
			}

			newArray.SetValue(point, index);
			newTypeArray.SetValue((Byte)type, index);

			for (Int32 i = index; i < Length; i++)
			{
				newArray.SetValue(_verticies[i], i + 1);
				newTypeArray.SetValue(_pathPointTypes[i], i + 1);
			}

			SetArray(newArray, newTypeArray);
		}

        /// <summary>
        /// Reduce the number of verticies so there aren't any real close to each other
        /// </summary>
        public void Reduce()
        {
			// The bounding box is already recalculated by SetArray whenever something is removed.
			// This call covers the case where nothing was removed.
			ReduceVerticies(_minReductionDistance);
			Update();
        }

		/// <summary>
		/// This maps the vertices into the unit square. For example, with a box of (10,20,50,40),
		/// the point (35,40) becomes (0.5,0.5). A zero-width or zero-height box divides by zero and
		/// gives infinity or NaN.
		/// </summary>
		public void Normalize()
		{
			// Adjust verticies by X and Y

			Single xOffset = -_boundingBox.X;
			Single yOffset = -_boundingBox.Y;

			Single scaleX = 1.0F / _boundingBox.Width;
			Single scaleY = 1.0F / _boundingBox.Height;

			for (Int32 i = 0; i < _verticies.Length; i++)
			{
				_verticies[i].X = (_verticies[i].X + xOffset) * scaleX;
				_verticies[i].Y = (_verticies[i].Y + yOffset) * scaleY;
			}

			// Only the origin is reset. Width and height keep their old values until the next
			// Update, so BoundingBox no longer matches the 1x1 extent.
			_boundingBox.X = _boundingBox.Y = 0;
		}
        #endregion

        #region Implementation

        private void Update()
        {
            CalculateBoundingRect();
        }

		internal AtomPathPointType TypeAt(Int32 i)
		{
			return (AtomPathPointType)_pathPointTypes[i];
		}

		private void CalculateBoundingRect()
		{
			// This throws if _verticies is null, so an array that was never set cannot be updated.
			if (_verticies.Length == 0)
			{
				_boundingBox = RectangleF.Empty;
				return;
			}

			Single l, r, t, b;

			l = r = _verticies[0].X;
			t = b = _verticies[0].Y;

			for (Int32 i = 0; i < _verticies.Length; i++)
			{
				PointF pt = _verticies[i];
				if (pt.X < l)
				{
					l = pt.X;
				} 
				
				if (pt.X > r)
				{
					r = pt.X;
				}

				if (pt.Y < t)
				{
					t = pt.Y;
				}

				if (pt.Y > b)
				{
					b = pt.Y;
				}
			}

			_boundingBox = RectangleF.FromLTRB(l, t, r, b);
		}

        private Single GetDistanceFromPointToSegment(PointF pointF, PointF p1, PointF p2)
        {
			Single dx1 = pointF.X - p1.X;
			Single dy1 = pointF.Y - p1.Y;
			Single dx2 = p2.X - p1.X;
			Single dy2 = p2.Y - p1.Y;

            // Be sure to handle the case when the segment is just a point!

			if ((dx2 == 0) && (dy2 == 0))
			{
				return GetDistanceBetweenPoints(pointF, p1);
			}

            // Compute the magnitude squared of the second vector:

			Single mag_squared = dx2 * dx2 + dy2 * dy2;

            // Compute the magnitude squared of the two vectors dotted together:

			Single dot_product = dx1 * dx2 + dy1 * dy2;

            // Compute the position of the closest point on the line as a fraction
            // from the first vertex. If this value is less than 0.0, the closest
            // point is the first vertex. If it is greater than 1.0, the closest
            // point is the second vertex.

			Single along = dot_product / mag_squared;

            // Compute the coordinates of the closest point.

			Single px, py;

            if (along < 0.0)
            {
                px = p1.X;
                py = p1.Y;
            }
            else if (along > 1.0)
            {
                px = p2.X;
                py = p2.Y;
            }
            else
            {
                px = p1.X + along * dx2;
                py = p1.Y + along * dy2;
            }
            
			// Return the distance between the points

			return GetDistanceBetweenPoints(pointF, new PointF(px, py));
        }

        private Single GetDistanceBetweenPoints(PointF p1, PointF p2)
        {
			return (Single)Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }
        
		private void ReduceVerticies(Single minDistance)
        {
            // Keep the value sane

            if (minDistance < 0)
            {
                minDistance = 0;
            }

            // Remove verticies that are closer than minDistance 
            // to the previous and next verticies in the list

			Int32 originalVertexCount = _verticies.Length;
			Int32 collapseCount = 0;
			Int32 firstIdx;
			Int32 lastIdx;

			Boolean[] collapseList = new Boolean[originalVertexCount];

			// Find all indexes that need to be collapsed

			for (Int32 i = 0; i < originalVertexCount; i++)
			{
				if (i == 0)
				{
					firstIdx = originalVertexCount - 1;
				}
				else
				{
					firstIdx = i - 1;
				}

				// Runs of near-collinear vertices are all marked, but firstIdx stays at the vertex
				// before the run. Every later vertex in the run is therefore measured against a
				// segment that starts at that same earlier point.
				while (i < originalVertexCount)
				{
					if (i == originalVertexCount - 1)
					{
						lastIdx = 0;
					}
					else
					{
						lastIdx = i + 1;
					}

					if (!(GetDistanceFromPointToSegment(_verticies[i], _verticies[firstIdx], _verticies[lastIdx]) < minDistance))
					{
						break;
					}

					// The current index is close to any of its neighbors. We need to do some consolidation
					
					collapseList[i] = true; // mark the node for collapse
					collapseCount++;			
					// After the inner loop breaks, the outer i++ also skips the vertex that
					// stopped the run, so that vertex is never tested as a candidate itself.
					i++; // move our lookup to the NEXT index because we just used this one as the target to collapse
				}
			}

			// Collapse the collapse indexes

			if (collapseCount > 0)
			{
				// If every vertex is marked, the result is an empty array and the bounding box
				// becomes RectangleF.Empty.
				Int32 newArrayCount = (originalVertexCount - collapseCount);
				PointF[] newVerticies = new PointF[newArrayCount];
				Byte[] newPathPointTypes = new Byte[newArrayCount];

				Int32 index = 0;
				for (Int32 i = 0; i < originalVertexCount; i++)
				{
					// If the vertex isn't marked for collapsing, put it in the collapsed array

					if (collapseList[i] == false)
					{
						newVerticies[index] = _verticies[i];
						newPathPointTypes[index] = _pathPointTypes[i];
						index++;
					}
				}

				SetArray(newVerticies, newPathPointTypes);
			}
        }
        #endregion

		public VertexArray()
		{
		}
	}
}
