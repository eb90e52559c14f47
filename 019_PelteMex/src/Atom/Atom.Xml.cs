/*
 * Reads an atom's element into the base atom's fields, writes the same element back, and copies
 * one atom's values into another. Load and Save use the same element names, so a value added to
 * one must be added to the other. Theme values read before the atom has a theme helper are kept as
 * a cloned navigator in _pendingThemeProp. New copies and clones go through NewCopyOrClone: it
 * builds an empty atom by reflection, then calls the virtual CopyOrClone, which derived classes
 * override and extend.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using CommonRefactor.Base.DataTypes;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
	// Loading, saving, copying and cloning. Each class writes its own element with its values
	// and the element of its base class inside; the base atom's element carries the name as an
	// attribute (as every atom's element does) and holds its bounding box as <boundingBox X Y Width
	// Height/> (as PageMetaInfo reads it), the values below, each as <name value="..."/>, then the
	// theme values, the events and the background image.
	public abstract partial class Atom
	{
		public static string XmlNode_Object = "atom";
		public const string XmlAttr_Value = "value";
		public const string XmlAttr_Text = "text";
		public const string XmlAttr_Type = "type";
		public const string XmlNode_Name = "name";
		public const string XmlNode_Version = "version";

		// These double as the names of the atom's properties.
		public const string XmlNode_Locked = "Locked";
		public const string XmlNode_Scannable = "Scannable";
		public const string XmlNode_ClientMargin = "ClientMargin";
		public const string XmlNode_DataBinding = "DataBinding";
		public const string XmlNode_IsTarget = "IsTarget";

		/// <summary>
		/// These names are used only as element names in this file, not as property names.
		/// </summary>
		private const string XmlNode_UniqueId = "uid";
		private const string XmlNode_BoundingBox = "boundingBox";
		private const string XmlNode_Hidden = "Hidden";
		private const string XmlNode_Disabled = "Disabled";
		private const string XmlNode_ScanOrder = "ScanOrder";
		private const string XmlNode_TargetScanType = "TargetScanType";
		private const string XmlNode_GroupScanType = "GroupScanType";
		private const string XmlNode_DragType = "DragType";
		private const string XmlNode_AudioCue = "AudioCue";
		private const string XmlNode_RowColAudioCue = "RowColAudioCue";
		private const string XmlNode_Message = "Message";
		private const string XmlNode_LCLID = "LCLID";
		private const string XmlNode_HAlign = "HorizontalAlignment";
		private const string XmlNode_VAlign = "VerticalAlignment";
		private const string XmlNode_Padding = "Padding";
		private const string XmlNode_GridLocation = "GridLocation";
		private const string XmlNode_SwipeStyle = "SwipeStyle";
		private const string XmlNode_Scrollable = "Scrollable";
		private const string XmlNode_ScrollVisibility = "ScrollVisibility";
		private const string XmlNode_HostOverrides = "HostOverrides";
		private const string XmlNode_BkgImage = "bkgimage";
		/// <summary>
		/// Written as the version attribute of every saved atom element; Load does not read it
		/// back.
		/// </summary>
		private const string _currentAtomVersion = "1.0";

		/// <summary>
		/// The virtual instance view of the element name, hidden from property grids and from code
		/// completion.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string XmlNode_ObjectProp => XmlNode_Object;

		/// <summary>Writes &lt;name value="value"/&gt;.</summary>
		public static void WriteXmlValue(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement(name);
			// A null value is written as an empty attribute, so the element always carries a value
			// attribute; on reading, a missing attribute also yields an empty string.
			writer.WriteAttributeString(XmlAttr_Value, value ?? string.Empty);
			writer.WriteEndElement();
		}

		/// <summary>Reads the base atom's element; unknown elements are skipped.</summary>
		public virtual bool Load(XPathNavigator node, bool bDisplay)
		{
			// A null node returns false and leaves every field as it was.
			if (node == null)
			{
				return false;
			}

			// A missing name attribute gives an empty string, not null.
			_name = node.GetAttribute(XmlNode_Name, string.Empty);
			// Children are read in document order, so a repeated element overwrites the earlier
			// one; an element that is absent leaves its field at its current value.
			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				XPathNavigator cur = iter.Current;
				string name = cur.Name;
				// Each branch below passes TextConverter a default, which is applied when val is
				// empty or cannot be converted; Disabled is stored inverted and is negated into
				// _enabled.
				string val = cur.GetAttribute(XmlAttr_Value, string.Empty);

				// An empty uid becomes null, so HasUniqueId reports false. For the bounding box,
				// each coordinate passes its current value as the default, so a missing attribute
				// keeps that coordinate.
				if (Is(name, XmlNode_UniqueId)) _uniqueId = string.IsNullOrEmpty(val) ? null : val;
				else if (Is(name, XmlNode_BoundingBox)) _boundingBox = new Rectangle(TextConverter.Int(cur.GetAttribute("X", string.Empty), _boundingBox.X), TextConverter.Int(cur.GetAttribute("Y", string.Empty), _boundingBox.Y),
					TextConverter.Int(cur.GetAttribute("Width", string.Empty), _boundingBox.Width), TextConverter.Int(cur.GetAttribute("Height", string.Empty), _boundingBox.Height));
				else if (Is(name, XmlNode_Locked)) _locked = TextConverter.Bool(val, false);
				else if (Is(name, XmlNode_Hidden)) _hidden = TextConverter.Bool(val, false);
				else if (Is(name, XmlNode_Disabled)) _enabled = !TextConverter.Bool(val, false);
				else if (Is(name, XmlNode_Scannable)) _scannable = TextConverter.Bool(val, true);
				else if (Is(name, XmlNode_ScanOrder)) _scanOrder = TextConverter.Int(val, 0);
				else if (Is(name, XmlNode_IsTarget)) _isTarget = TextConverter.Bool(val, false);
				else if (Is(name, XmlNode_TargetScanType)) _targetScanType = TextConverter.Enum(val, AtomTargetScanType.Scan);
				else if (Is(name, XmlNode_GroupScanType)) _groupScanType = TextConverter.Enum(val, GroupScanType.Default);
				else if (Is(name, XmlNode_DragType)) _movableType = TextConverter.Enum(val, MovableObjectType.None);
				else if (Is(name, XmlNode_AudioCue)) _audioCue = val;
				else if (Is(name, XmlNode_RowColAudioCue)) RowColAudioCue = val;
				else if (Is(name, XmlNode_Message)) Message = val;
				else if (Is(name, XmlNode_LCLID)) LCLID = val;
				else if (Is(name, XmlNode_DataBinding)) DataBinding = val;
				else if (Is(name, XmlNode_ClientMargin)) _clientMargin = TextConverter.Int(val, 0);
				else if (Is(name, XmlNode_HAlign)) _horizontalAlignment = TextConverter.Enum(val, HorizontalAlign.Free);
				else if (Is(name, XmlNode_VAlign)) _verticalAlignment = TextConverter.Enum(val, VerticalAlign.Free);
				else if (Is(name, XmlNode_Padding)) _padding = TextConverter.Padding(val, _padding);
				else if (Is(name, XmlNode_GridLocation)) _gridLocation = TextConverter.Point(val, Point.Empty);
				else if (Is(name, XmlNode_SwipeStyle)) SwipeStyle = TextConverter.Enum(val, AtomSwipeStyle.None);
				else if (Is(name, XmlNode_Scrollable)) Scrollable = TextConverter.Bool(val, false);
				else if (Is(name, XmlNode_ScrollVisibility)) ScrollVisibility = TextConverter.Enum(val, AtomScrollVisibility.Auto);
				else if (Is(name, XmlNode_HostOverrides)) HostOverrides = TextConverter.Enum(val, HostOverrideFlags.None);
				else if (Is(name, ThemePropHelper.XML_NODE_NAME))
				{
					// With no helper yet, the theme element cannot be applied now.
					if (_propHelper != null)
					{
						_propHelper.Load(cur);
					}
					else
					{
						// The navigator is cloned because the iterator moves cur on to the next
						// element; the clone keeps this element's position for later.
						_pendingThemeProp = cur.Clone();
					}
				}
				else if (Is(name, ScriptEvents.XmlNode_Root)) _events = new ScriptEvents(this, cur);
				else if (Is(name, XmlNode_BkgImage)) _bkgImage = new AtomImage(cur, _mainWindow?.MediaManager);
			}

			// A hidden atom starts invisible outside design mode; the designer draws it ghosted.
			if (Mode != ApplicationMode.Design)
			{
				// In design mode _visible is left untouched, so the designer can still draw a
				// hidden atom.
				_visible = !_hidden;
			}
			return true;
		}

		/// <summary>
		/// Matching ignores case, so an element named "LOCKED" still sets Locked.
		/// </summary>
		private static bool Is(string name, string xmlName) => string.Equals(name, xmlName, StringComparison.OrdinalIgnoreCase);

		/// <summary>Writes the base atom's element.</summary>
		public virtual void Save(XmlWriter writer)
		{
			// The version and name are attributes; everything else is a child element.
			writer.WriteStartElement(XmlNode_Object);
			writer.WriteAttributeString(XmlNode_Version, _currentAtomVersion);

			writer.WriteAttributeString(XmlNode_Name, _name ?? string.Empty);
			// An atom without an id writes no uid element, and loading then keeps whatever id the
			// atom already has.
			if (HasUniqueId())
			{
				WriteXmlValue(writer, XmlNode_UniqueId, _uniqueId);
			}
			writer.WriteStartElement(XmlNode_BoundingBox);
			writer.WriteAttributeString("X", _boundingBox.X.ToString());
			writer.WriteAttributeString("Y", _boundingBox.Y.ToString());
			writer.WriteAttributeString("Width", _boundingBox.Width.ToString());
			writer.WriteAttributeString("Height", _boundingBox.Height.ToString());
			writer.WriteEndElement();
			// Booleans are written by bool.ToString, as "True" or "False".
			WriteXmlValue(writer, XmlNode_Locked, _locked.ToString());
			WriteXmlValue(writer, XmlNode_Hidden, _hidden.ToString());
			// Disabled is the inverse of _enabled, matching the negation in Load.
			WriteXmlValue(writer, XmlNode_Disabled, (!_enabled).ToString());
			WriteXmlValue(writer, XmlNode_Scannable, _scannable.ToString());
			WriteXmlValue(writer, XmlNode_ScanOrder, _scanOrder.ToString());
			WriteXmlValue(writer, XmlNode_IsTarget, _isTarget.ToString());
			WriteXmlValue(writer, XmlNode_TargetScanType, _targetScanType.ToString());
			WriteXmlValue(writer, XmlNode_GroupScanType, _groupScanType.ToString());
			WriteXmlValue(writer, XmlNode_DragType, _movableType.ToString());
			WriteXmlValue(writer, XmlNode_ClientMargin, _clientMargin.ToString());
			WriteXmlValue(writer, XmlNode_HAlign, _horizontalAlignment.ToString());
			WriteXmlValue(writer, XmlNode_VAlign, _verticalAlignment.ToString());
			WriteXmlValue(writer, XmlNode_Padding, TextConverter.ToString(_padding));
			WriteXmlValue(writer, XmlNode_GridLocation, TextConverter.ToString(_gridLocation));
			// Strings that are null or empty are not written at all.
			WriteOptional(writer, XmlNode_AudioCue, _audioCue);
			WriteOptional(writer, XmlNode_RowColAudioCue, RowColAudioCue);
			WriteOptional(writer, XmlNode_Message, Message);
			WriteOptional(writer, XmlNode_LCLID, LCLID);
			WriteOptional(writer, XmlNode_DataBinding, DataBinding);
			// The four swipe and scroll values are written together only when any of them differs
			// from its default. For example, Scrollable = true alone writes all four; all defaults
			// write none.
			if (SwipeStyle != AtomSwipeStyle.None || Scrollable || ScrollVisibility != AtomScrollVisibility.Auto || HostOverrides != HostOverrideFlags.None)
			{
				WriteXmlValue(writer, XmlNode_SwipeStyle, SwipeStyle.ToString());
				WriteXmlValue(writer, XmlNode_Scrollable, Scrollable.ToString());
				WriteXmlValue(writer, XmlNode_ScrollVisibility, ScrollVisibility.ToString());
				WriteXmlValue(writer, XmlNode_HostOverrides, HostOverrides.ToString());
			}

			// The theme values, events and background image come after the plain values, in that
			// order; each one that is null is skipped.
			_propHelper?.Save(writer);
			_events?.Save(writer);
			_bkgImage?.Save(writer, XmlNode_BkgImage);

			writer.WriteEndElement();
		}

		private static void WriteOptional(XmlWriter writer, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				WriteXmlValue(writer, name, value);
			}
		}

		#region Copy and clone

		/// <summary>A new atom of the same type with the same values and a new id.</summary>
		public virtual object Clone() => NewCopyOrClone(false, true);

		/// <summary>A clone; without fullCopy a container's children are not cloned.</summary>
		public object Clone(bool fullCopy) => NewCopyOrClone(false, fullCopy);

		/// <summary>A new atom of the same type that is an exact copy, id included (used for undo).</summary>
		public Atom NewCopy() => NewCopyOrClone(true, true);

		/// <summary>Makes this atom an exact copy of source.</summary>
		public void Copy(Atom source)
		{
			// Copying an atom onto itself is ignored. Copy always keeps the id and includes
			// children.
			if (source != null && source != this)
			{
				CopyOrClone(source, true, true);
			}
		}

		public Atom NewCopyOrClone(bool isCopy, bool fullCopy)
		{
			Atom atom = CreateInstance();
			// CopyOrClone does not set _parent, so a copy starts with no parent.
			atom.CopyOrClone(this, isCopy, fullCopy);
			// A clone keeps its source's parent (without being one of its children), so it still
			// knows where it was: the designer pastes, sprays and inserts it from its screen rect.
			if (!isCopy)
			{
				atom._parent = _parent;
			}
			return atom;
		}

		/// <summary>An empty atom of this type made with its (MainWindow) constructor.</summary>
		protected virtual Atom CreateInstance()
		{
			// Finds a public or non-public instance constructor whose only parameter is a
			// MainWindow.
			ConstructorInfo ctor = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(MainWindow) }, null);
			if (ctor == null)
			{
				// A derived type without such a constructor cannot be cloned or copied unless it
				// overrides CreateInstance.
				throw new InvalidOperationException($"{GetType().Name} has no constructor taking a MainWindow, so it cannot be copied.");
			}
			// The new atom shares this atom's main window, so it picks up that window's theme in
			// the base constructor.
			return (Atom)ctor.Invoke(new object[] { _mainWindow });
		}

		/// <summary>
		/// Copies the base atom's values from sourceAtom. A copy keeps the id, a clone gets a new
		/// one; fullCopy also copies the children (in AtomOpen).
		/// </summary>
		protected virtual void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			// A null source leaves this atom unchanged.
			if (sourceAtom == null)
			{
				return;
			}

			_name = sourceAtom._name;
			// Example: a copy of an atom with id "a" keeps "a"; a clone of it gets a fresh Guid; a
			// clone of an atom without an id keeps the source's empty or null id.
			_uniqueId = isCopy || !sourceAtom.HasUniqueId() ? sourceAtom._uniqueId : Guid.NewGuid().ToString();
			_boundingBox = sourceAtom._boundingBox;
			_scale = sourceAtom._scale;
			_offset = sourceAtom._offset;
			_rotation = sourceAtom._rotation;
			_capabilities = sourceAtom._capabilities;
			// Run-time visibility is copied as it is, not recomputed from _hidden.
			_visible = sourceAtom._visible;
			_hidden = sourceAtom._hidden;
			_enabled = sourceAtom._enabled;
			_locked = sourceAtom._locked;
			_scannable = sourceAtom._scannable;
			_scanOrder = sourceAtom._scanOrder;
			_isTarget = sourceAtom._isTarget;
			_targetScanType = sourceAtom._targetScanType;
			_groupScanType = sourceAtom._groupScanType;
			_movableType = sourceAtom._movableType;
			_audioCue = sourceAtom._audioCue;
			_clientMargin = sourceAtom._clientMargin;
			_minimumSize = sourceAtom._minimumSize;
			_gridLocation = sourceAtom._gridLocation;
			_padding = sourceAtom._padding;
			_horizontalAlignment = sourceAtom._horizontalAlignment;
			_verticalAlignment = sourceAtom._verticalAlignment;
			// These go through their property setters, unlike the fields above.
			RowColAudioCue = sourceAtom.RowColAudioCue;
			TextCue = sourceAtom.TextCue;
			Message = sourceAtom.Message;
			LCLID = sourceAtom.LCLID;
			DataBinding = sourceAtom.DataBinding;
			SwipeStyle = sourceAtom.SwipeStyle;
			Scrollable = sourceAtom.Scrollable;
			ScrollVisibility = sourceAtom.ScrollVisibility;
			HostOverrides = sourceAtom.HostOverrides;
			IsEmbedded = sourceAtom.IsEmbedded;
			_subClassIdValue = sourceAtom.SubClassId.SubClassId;

			// Events are cloned with this atom as the new owner.
			_events = sourceAtom._events?.Clone(this);
			_bkgImage = sourceAtom._bkgImage?.Clone();

			// When the source has no theme helper, this atom keeps any helper it already had.
			if (sourceAtom._propHelper != null)
			{
				_propHelper = new ThemePropHelper(this, sourceAtom._propHelper.Theme, ClassType, _subClassIdValue);
				((ThemeProp)_propHelper).Copy(sourceAtom._propHelper);
				// UpdateCurVal runs after Copy, so the helper works from the values it has just
				// copied.
				_propHelper.UpdateCurVal();
			}
		}

		#endregion
	}
}
