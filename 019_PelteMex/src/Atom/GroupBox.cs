/*
 * Implements a group box container on top of AtomOpen whose own state is a title string and a
 * title rectangle. The Text setter is the single path that recomputes the rectangle and redraws,
 * and construction, loading, SetText and external edits all go through it. Load and Save use a
 * GroupBox element holding a text child and the AtomOpen element, and CopyOrClone copies the title
 * before handing the rest to the base. The property list is built lazily and adds several entries
 * only for power users.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	/// <summary>
	/// Provides an object to simulate a Group Box.
	/// </summary>
	public class GroupBox: AtomOpen
	{
		#region Variables

		private readonly String _currentVersion = "1.0";
		private String _titleText;
		/// <summary>
		/// Kept equal to BoundingBox by CalcRects, which runs on construction, on every Text
		/// assignment and on size changes.
		/// </summary>
		private Rectangle _titleRect;

		#endregion

		#region Public properties

        public override String FriendlyObjectName
        {
			get { return "Group Box"; }
        }

        public override String XmlNode_ObjectProp { get { return XmlNode_Object; } }

		#region Overrides

		public override void OnTransformChanged(AtomTransformType type)
		{
			base.OnTransformChanged(type);
			// Bitwise flag test, so a transform that combines Size with other flags still
			// recomputes the rectangle, while other transforms leave it as it was.
			if ((type & AtomTransformType.Size) != 0)
			{
				CalcRects();
			}
		}

		#endregion

		public String Text
		{
			get
			{
				return _titleText;
			}
			set
			{
				// The rectangle is recomputed before Invalidate so the redraw uses the new layout.
				_titleText = value;
				CalcRects();
				Invalidate();
			}
		}

		/// <summary>
		/// Get the property enumerator for this object
		/// </summary>
		public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			yield return new AtomPropertyDef("Text", AtomPropertyType.Text);
			yield return new AtomPropertyDef("Hidden", AtomPropertyType.Hidden);
			yield return new AtomPropertyDef("Disabled", AtomPropertyType.Disabled);
			yield return new AtomPropertyDef(XmlNode_Locked, AtomPropertyType.Locked);

			// Because this is an iterator method, the power-user flag is read when the sequence is
			// enumerated, not when GetPropertyEnumerator is called.
			if (PelteMex.LWData.LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef(XmlNode_Scannable, AtomPropertyType.Scannable);
				yield return new AtomPropertyDef("GroupScanType", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("RowColAudioCue", AtomPropertyType.Generic);
			}
			
			yield return new AtomPropertyDef("Name", AtomPropertyType.ObjectName);
			yield return new AtomPropertyDef("Events", AtomPropertyType.Events);

			if (PelteMex.LWData.LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef(XmlNode_DataBinding, AtomPropertyType.Generic);
			}

			yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin);

			//	Add common group properties
			foreach (AtomPropertyDef propertyDef in GetGroupProps())
			{
				// The yield order sets the order of the list, so the shared group properties fall
				// between ClientMargin and the alignment entries.
				yield return propertyDef;
			}

			yield return new AtomPropertyDef("HorizontalAlignment", AtomPropertyType.HorizontalAlignment);
			yield return new AtomPropertyDef("VerticalAlignment", AtomPropertyType.VerticalAlignment);

			if (PelteMex.LWData.LWDataManager.IsPowerUser)
			{
				yield return new AtomPropertyDef("HostOverrideSwipeStyle", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("HostOverrideScrollVisibility", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("HostOverrideScrollSize", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("Scrollable", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("SwipeStyle", AtomPropertyType.Generic);
				yield return new AtomPropertyDef("ScrollVisibility", AtomPropertyType.Generic);
			}
		}

		public override ThemeClassType ClassType
		{
			get
			{
				return ThemeClassType.Groupbox;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Construct an instance of a GroupBox from the mainWindow
		/// </summary>
        public GroupBox(MainWindow mainWindow): base(mainWindow)
		{
			Capabilities = Capability.Editable | Capability.Modifiable | Capability.AcceptChildren | Capability.Movable | Capability.Saveable | Capability.Sizable;
			// Going through the setter leaves _titleText as an empty string rather than null when
			// nothing else sets it.
			Text = String.Empty;
			CalcRects();
		}

        /// <summary>
        /// Construct an instance of a GroupBox from an xml node
        /// </summary>
        public GroupBox(MainWindow mainWindow, XPathNavigator node, Boolean bDisplay) : this(mainWindow)
        {
            // Runs after the chained constructor, so loaded values replace the defaults set there.
            Load(node, bDisplay);
        }

		#endregion

		#region Public methods

		public static String XmlNode_Object = "GroupBox";

		private void CalcRects()
		{
			_titleRect = BoundingBox;
		}

		#endregion

		#region AtomIO

		/// <summary>
		/// Load the groupbox's contents from a V-Nav node
		/// </summary>
		/// <param name="node">Node to read</param>
		/// <param name="bDisplay">Should the objects be instantianted?</param>
		/// <returns>Boolean success</returns>
        public override Boolean Load(XPathNavigator node, Boolean bDisplay)
        {
            node.GetAttribute("version", String.Empty);
		    node.GetAttribute(XmlNode_Name, String.Empty);

            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				// The title comes from the value attribute of a child element named like
				// XmlAttr_Text, matched case-insensitively; a missing attribute yields an empty
				// string from GetAttribute.
				if (String.Equals(iter.Current.Name, XmlAttr_Text, StringComparison.OrdinalIgnoreCase)) // Text
				{
					_titleText = iter.Current.GetAttribute(XmlAttr_Value, String.Empty);
				}
				else if (String.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase)) // AtomOpen
				{
					// base.XmlNode_ObjectProp calls AtomOpen's implementation rather than this
					// override, so this matches the base class's element name instead of
					// "GroupBox".
					base.Load(iter.Current, bDisplay);
				}
			}

			// Reassigning through the setter recalculates the rectangle and invalidates after the
			// base state is loaded; with no text element the title keeps its earlier value.
			Text = _titleText;
			return true;
        }

		/// <summary>
		/// Save the contents of the container.
		/// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			
			// Written before the base element, though Load accepts the two children in either
			// order.
			WriteXmlValue(writer, XmlAttr_Text, Text);
			base.Save(writer);

            writer.WriteEndElement();
        }

		/// <summary>
		/// Gets text from this object
		/// </summary>
		/// <param name="type">Which type of text to return - Display, Symbol, or Exported</param>
		/// <returns>String the requested text</returns>
		public override String GetText(GetTextType type, Boolean includeFormatting, Boolean includeCode, Boolean includeSpeech)
		{
			// Every text type and flag combination returns the same plain title.
			return Text;
		}

		public override void SetText(String text, Boolean isUserText, SymbolateType symbolateType)
		{
			Text = text;
		}

		#endregion

        public override void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
        {
            base.OnAddToScreenModel(modelList, flags, isRootAtom);
        }

		#region Cloning

		protected override void CopyOrClone(Atom sourceAtom, Boolean isCopy, Boolean fullCopy)
		{
			// A source of another type returns before the base call, so nothing at all is copied.
			if (!(sourceAtom is GroupBox))
			{
				return;
			}
			
			GroupBox sourceGroupBox = (GroupBox)sourceAtom;
			
			// Assigned straight to the field, bypassing the Text setter, so no rectangle
			// recalculation or invalidation happens here.
			_titleText = sourceGroupBox._titleText;
			
			base.CopyOrClone(sourceAtom, isCopy, fullCopy);
		}

		#endregion
	}
}
