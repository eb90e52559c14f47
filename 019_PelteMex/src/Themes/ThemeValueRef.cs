using System;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;

using PelteMex.Core;

namespace PelteMex.Themes
{
	/// <summary>
	/// Theme color reference object, used by the theme's property helper.
	/// </summary>
	public struct ThemeColorRef : ICloneable
	{
		#region Data Members

		private const string keyColor = "Color";
		private const string keyColorIdx = "Idx";
		private const string keyColorSubIdx = "SubIdx";

		/// <summary>
		/// Current return value of this reference.
		/// </summary>
		private Color _curVal;
		/// <summary>
		/// Default value of this reference.
		/// </summary>
		private Color _dfltVal;

		/// <summary>
		/// Value which should return if set.
		/// </summary>
		public Color? Color;
		/// <summary>
		/// Index of color according to its index within the standard theme
		/// color index.
		/// </summary>
		public int? ColorIdx;
		/// <summary>
		/// Sub-index for the palette that has multiple color options.
		/// </summary>
		public int ColorSubIdx;

		// Used for debugging purposes
		private string _name;

		#endregion

		#region Exported Properties

		public Color CurVal
		{
			get { return _curVal; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Quick constructor for immediately known colors.
		/// </summary>
		/// <param name="color">Color to set as the current value.</param>
		public ThemeColorRef(Color color)
		{
			Color = color;
			ColorIdx = null;
			ColorSubIdx = 0;
			// An explicit colour is used both as the set value and as the default, so Reset falls
			// back to that same colour.
			_curVal = _dfltVal = color;
			_name = null;
		}

		/// <summary>
		/// Construct a new color reference structure using the supplied reference
		/// fields.
		/// </summary>
		/// <param name="color">Specific color value to which to refer.</param>
		/// <param name="colorIdx">Theme color standard color idx to which to refer.</param>
		/// <param name="colorSubIdx">Theme color standard color sub idx to which to refer.</param>
		public ThemeColorRef(Color? color, int? colorIdx, int colorSubIdx = 0)
			: this(color, colorIdx, colorSubIdx, color.HasValue ? color.Value : System.Drawing.Color.Transparent)
		{
		}

		/// <summary>
		/// Construct a new color reference structure using the supplied reference
		/// fields.
		/// </summary>
		/// <param name="color">Specific color value to which to refer.</param>
		/// <param name="colorIdx">Theme color standard color idx to which to refer.</param>
		/// <param name="colorSubIdx">Theme color standard color sub idx to which to refer.</param>
		/// <param name="dfltVal">Color to use for the default value</param>
		public ThemeColorRef(Color? color,int? colorIdx, int colorSubIdx, Color dfltVal)
		{
			Color = color;
			ColorIdx = colorIdx;
			ColorSubIdx = colorSubIdx;
			_curVal = _dfltVal = dfltVal;
			_name = null;
		}

		#endregion 

		#region Operators

		/// <summary>
		/// Implicitly convert a theme color reference structure to a color value.
		/// </summary>
		/// <param name="clrRef">Theme color reference structure to implicitly convert.</param>
		/// <returns>Color equivalent to the color reference structure.</returns>
		public static implicit operator Color(ThemeColorRef clrRef)
		{
			return clrRef.CurVal;
		}

		/// <summary>
		/// Implicitly convert a color value to a color reference structure.
		/// </summary>
		/// <param name="clrVal">Color to implicitly convert.</param>
		/// <returns>Theme color reference structure equivalent to the supplied value.</returns>
		public static implicit operator ThemeColorRef(Color clrVal)
		{
			return new ThemeColorRef(clrVal);
		}

		#endregion

		#region Exported Functions

		/// <summary>
		/// Reset this theme color reference to the default state.
		/// </summary>
		public void Reset()
		{
			Color = null;
			ColorIdx = null;
			ColorSubIdx = 0;
			_curVal = _dfltVal;
		}

		/// <summary>
		/// Make a complete clone of this structure.
		/// </summary>
		/// <returns>New clone and as an object.</returns>
		public object Clone()
		{
			// new ThemeColorRef() zeroes every field, so Copy must set all of them; _name is not
			// copied and stays null.
			ThemeColorRef clone = new ThemeColorRef();
			clone.Copy(this);
			return clone;
		}

		/// <summary>
		/// Copy a ThemeColorRef
		/// </summary>
		/// <param name="sourceRef">Color Reference to copy.</param>
		public void Copy(ThemeColorRef sourceRef)
		{
			Color = sourceRef.Color;
			ColorIdx = sourceRef.ColorIdx;
			ColorSubIdx = sourceRef.ColorSubIdx;
			_curVal = sourceRef.CurVal;
			_dfltVal = sourceRef._dfltVal;
		}

		/// <summary>
		/// Update the current return value of this color reference.
		/// </summary>
		/// <param name="theme">Theme used to resolve indexed colors.</param>
		/// <param name="parentRef">Parent color reference to use if this one is not set.</param>
		public void UpdateCurVal(ITheme theme, ThemeColorRef? parentRef)
		{
			// An explicit colour takes priority over an index, even when both are set.
			if (Color.HasValue)
			{
				// color refers directly to the current color.
				//
				_curVal = Color.Value;
			}
			else if (theme != null && ColorIdx.HasValue)
			{
				// obtain the current color from the color index
				//
				ThemeColor palette = theme.Colors[(int)ColorIdx];
				// A missing palette keeps the previous _curVal and does not fall back to the
				// parent.
				if (palette != null)
				{
					_curVal = palette[ColorSubIdx];
				}
			}
			else if (parentRef.HasValue)
			{
				// get the color from the parent reference
				//
				_curVal = parentRef.Value.CurVal;
			}
			if (theme != null)
				_name = theme.ColorName(this);
		}

		/// <summary>
		/// Load an XML node which contains the color node data to populate this color reference.
		/// </summary>
		/// <param name="node">XML node to load the color reference from.</param>
		public void Load(XPathNavigator node)
		{
			string attr = node.GetAttribute(keyColor, string.Empty);
			// An explicit colour attribute wins, and the index attributes are then ignored. A
			// missing SubIdx reads as 0. Existing fields are not cleared, so callers reset before
			// loading.
			if (attr != string.Empty)
			{
				Color = TextConverter.Color(attr);
			}
			else
			{
				attr = node.GetAttribute(keyColorIdx, string.Empty);
				if (attr != string.Empty)
				{
					ColorIdx = TextConverter.Int(attr, 0);
				}
				ColorSubIdx = TextConverter.Int(node.GetAttribute(keyColorSubIdx, string.Empty), 0);
			}
		}

		/// <summary>
		/// Save an XML node which will contain the theme color reference data.
		/// </summary>
		/// <param name="outputWriter">XmlWriter into which to save the color reference.</param>
		/// <param name="nodeName">Name of the node into which the color reference will be saved.</param>
		public void Save(XmlWriter outputWriter, string nodeName)
		{
			// Only explicit settings are written, which keeps inherited and default colours out of
			// the file. When both are set, only Color is saved, matching the priority used when
			// resolving.
			if (Color.HasValue || ColorIdx.HasValue)
			{
				outputWriter.WriteStartElement(nodeName);
				if (Color.HasValue)
				{
					outputWriter.WriteAttributeString(keyColor, TextConverter.ToString(Color.Value));
				}
				else if (ColorIdx.HasValue)
				{
					outputWriter.WriteAttributeString(keyColorIdx, ColorIdx.Value.ToString());
					outputWriter.WriteAttributeString(keyColorSubIdx, ColorSubIdx.ToString());
				}
				outputWriter.WriteEndElement();
			}
		}

		#endregion
	}

	/// <summary>
	/// Theme string reference object, used by the theme's property helper.
	/// </summary>
	public struct ThemeStringRef : ICloneable
	{
		#region Data Members

		private const string keyValue = "Value";

		/// <summary>
		/// Current return value of this reference.
		/// </summary>
		private string _curVal;
		/// <summary>
		/// Default value of this reference.
		/// </summary>
		private string _dfltVal;

		/// <summary>
		/// The explicitly set value
		/// </summary>
		public string SetVal;

		#endregion

		#region Exported Properties

		public string CurVal
		{
			get { return _curVal; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new string reference structure using the supplied reference
		/// fields.
		/// </summary>
		/// <param name="value">String value to store.</param>
		public ThemeStringRef(string value,string dfltVal)
		{
			SetVal = value;
			_curVal = _dfltVal = dfltVal;
		}

		/// <summary>
		/// The value is both the set value and the default, as with the implicit conversion.
		/// </summary>
		public ThemeStringRef(string value) : this(value, value)
		{
		}

		#endregion 

		#region Operators

		/// <summary>
		/// Implicitly convert a theme string reference structure to a string value.
		/// </summary>
		/// <param name="stringRef">Theme string reference structure to implicitly convert.</param>
		/// <returns>String equivalent to the string reference structure.</returns>
		public static implicit operator string(ThemeStringRef stringRef)
		{
			return stringRef.CurVal;
		}
		/// <summary>
		/// Implicitly convert a string value to a string reference structure.
		/// </summary>
		/// <param name="stringVal">String to implicitly convert.</param>
		/// <returns>Theme string reference structure equivalent to the supplied value.</returns>
		public static implicit operator ThemeStringRef(string stringVal)
		{
			// The implicit conversion makes the string both the set value and the default.
			return new ThemeStringRef(stringVal, stringVal);
		}

		#endregion

		#region Exported Functions

		/// <summary>
		/// Reset this theme string reference to the default state.
		/// </summary>
		public void Reset()
		{
			SetVal = null;
			_curVal = _dfltVal;
		}

		/// <summary>
		/// Make a complete clone of this structure.
		/// </summary>
		/// <returns>New clone and as an object.</returns>
		public object Clone()
		{
			ThemeStringRef clone = new ThemeStringRef();
			clone.Copy(this);
			return clone;
		}

		/// <summary>
		/// Copy a ThemeStringRef
		/// </summary>
		/// <param name="sourceRef">ThemeStringRef to copy.</param>
		public void Copy(ThemeStringRef sourceRef)
		{
			SetVal = sourceRef.SetVal;
			_curVal = sourceRef._curVal;
			_dfltVal = sourceRef._dfltVal;
		}

		/// <summary>
		/// Update the current return value.
		/// </summary>
		/// <param name="parentRef">Parent string reference to use if this one is not set.</param>
		public void UpdateCurVal(ThemeStringRef? parentRef)
		{
			// A parent is used only when no value is set; with neither, CurVal keeps its last
			// value.
			if (SetVal != null)
			{
				_curVal = SetVal;
			}
			else if (parentRef.HasValue)
			{
				_curVal = parentRef.Value.CurVal;
			}
		}

		/// <summary>
		/// Load an XML node which contains the string node data to populate this string reference.
		/// </summary>
		/// <param name="node">XML node to load the string reference from.</param>
		public void Load(XPathNavigator node)
		{
			string attr = node.GetAttribute(keyValue, string.Empty);
			if (attr != string.Empty)
			{
				SetVal = attr;
			}
		}

		/// <summary>
		/// Save an XML node which will contain the theme string reference data.
		/// </summary>
		/// <param name="outputWriter">XmlWriter into which to save the string reference.</param>
		/// <param name="nodeName">Name of the node into which the string reference will be saved.</param>
		public void Save(XmlWriter outputWriter, string nodeName)
		{
			if (SetVal != null)
			{
				outputWriter.WriteStartElement(nodeName);
				outputWriter.WriteAttributeString(keyValue, SetVal);
				outputWriter.WriteEndElement();
			}
		}

		#endregion
	}

	/// <summary>
	/// Theme int reference object, used by the theme's property helper.
	/// </summary>
	public struct ThemeIntRef : ICloneable
	{
		#region Data Members

		private const string keyValue = "Value";

		/// <summary>
		/// Current return value of this reference.
		/// </summary>
		private int _curVal;
		/// <summary>
		/// Default value of this reference.
		/// </summary>
		private int _dfltVal;

		/// <summary>
		/// The explicitly set value
		/// </summary>
		public int? SetVal;

		#endregion

		#region Exported Properties

		public int CurVal
		{
			get { return _curVal; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new int reference structure using the supplied reference
		/// fields.
		/// </summary>
		/// <param name="value">Integer value to store.</param>
		public ThemeIntRef(int? value,int dfltVal)
		{
			SetVal = value;
			_curVal = _dfltVal = dfltVal;
		}

		#endregion 

		#region Operators

		/// <summary>
		/// Implicitly convert a theme int reference structure to theint value.
		/// </summary>
		/// <param name="intRef">Color Theme int reference structure to implicitly convert.</param>
		/// <returns>Int equivalent to the Themeint reference structure.</returns>
		public static implicit operator int(ThemeIntRef intRef)
		{
			return intRef.CurVal;
		}

		/// <summary>
		/// Implicitly convert an int value to a theme int reference structure.
		/// </summary>
		/// <param name="intVal">Int to implicitly convert.</param>
		/// <returns>Theme int reference structure equivalent to thesupplied value.</returns>
		public static implicit operator ThemeIntRef(int intVal)
		{
			// The implicit conversion sets both SetVal and the default, so Reset keeps this value.
			return new ThemeIntRef(intVal, intVal);
		}

		#endregion

		#region Exported Functions

		/// <summary>
		/// Reset this theme int reference to the default state.
		/// </summary>
		public void Reset()
		{
			SetVal = null;
			_curVal = _dfltVal;
		}

		/// <summary>
		/// Make a complete clone of this structure.
		/// </summary>
		/// <returns>New clone and as an object.</returns>
		public object Clone()
		{
			ThemeIntRef clone = new ThemeIntRef();
			clone.Copy(this);
			return clone;
		}

		/// <summary>
		/// Copy a ThemeIntRef
		/// </summary>
		/// <param name="sourceRef">ThemeIntRef to copy.</param>
		public void Copy(ThemeIntRef sourceRef)
		{
			SetVal = sourceRef.SetVal;
			_curVal = sourceRef._curVal;
			_dfltVal = sourceRef._dfltVal;
		}

		/// <summary>
		/// Update the current return value.
		/// </summary>
		/// <param name="parentRef">Parent int reference to use if this one is not set.</param>
		public void UpdateCurVal(ThemeIntRef? parentRef)
		{
			if (SetVal.HasValue)
			{
				_curVal = SetVal.Value;
			}
			else if (parentRef.HasValue)
			{
				_curVal = parentRef.Value.CurVal;
			}
		}

		/// <summary>
		/// Load an XML node which contains the int node data to populate this int reference.
		/// </summary>
		/// <param name="node">XML node to load the int reference from.</param>
		public void Load(XPathNavigator node)
		{
			string attr = node.GetAttribute(keyValue, string.Empty);
			if (attr != string.Empty)
			{
				SetVal = TextConverter.Int(attr,0);
			}
		}

		/// <summary>
		/// Save an XML node which will contain the int string reference data.
		/// </summary>
		/// <param name="outputWriter">XmlWriter into which to save the int reference.</param>
		/// <param name="nodeName">Name of the node into which the int reference will be saved.</param>
		public void Save(XmlWriter outputWriter, string nodeName)
		{
			if (SetVal.HasValue)
			{
				outputWriter.WriteStartElement(nodeName);
				outputWriter.WriteAttributeString(keyValue, SetVal.Value.ToString());
				outputWriter.WriteEndElement();
			}
		}

		#endregion
	}

	/// <summary>
	/// Theme enum reference object, used by the theme's property helper.
	/// </summary>
	public struct ThemeEnumRef<T> : ICloneable where T : struct
	{
		#region Data Members

		private const string keyValue = "Value";

		/// <summary>
		/// Current return value of this reference.
		/// </summary>
		private T _curVal;
		/// <summary>
		/// Default value of this reference.
		/// </summary>
		private T _dfltVal;

		/// <summary>
		/// The explicitly set value
		/// </summary>
		public T? SetVal;

		#endregion

		#region Exported Properties

		public T CurVal
		{
			get { return _curVal; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new enum reference structure using the supplied reference
		/// fields.
		/// </summary>
		/// <param name="value">Emum value to store.</param>
		public ThemeEnumRef(T? value, T dfltVal)
		{
			SetVal = value;
			_dfltVal = dfltVal;
			_curVal = dfltVal;
		}

		/// <summary>
		/// The value is also the default, as with the implicit conversion; no value gives default(T).
		/// </summary>
		public ThemeEnumRef(T? value) : this(value, value ?? default(T))
		{
		}

		#endregion 

		#region Operators

		/// <summary>
		/// Implicitly convert a theme enum reference structure to theenum value.
		/// </summary>
		/// <param name="enumRef">Color Theme enum reference structure to implicitly convert.</param>
		/// <returns>Enum equivalent to the Themeenum reference structure.</returns>
		public static implicit operator T(ThemeEnumRef<T> enumRef)
		{
			return enumRef._curVal;
		}

		/// <summary>
		/// Implicitly convert an Enum value to a theme enum reference structure.
		/// </summary>
		/// <param name="enumVal">Enum to implicitly convert.</param>
		/// <returns>Theme enum reference structure equivalent to thesupplied value.</returns>
		public static implicit operator ThemeEnumRef<T>(T enumVal)
		{
			return new ThemeEnumRef<T>(enumVal, enumVal);
		}

		#endregion

		#region Exported Functions

		/// <summary>
		/// Reset this theme Enum reference to the default state.
		/// </summary>
		public void Reset()
		{
			SetVal = null;
			_curVal = _dfltVal;
		}

		/// <summary>
		/// Make a complete clone of this structure.
		/// </summary>
		/// <returns>New clone and as an object.</returns>
		public object Clone()
		{
			ThemeEnumRef<T> clone = new ThemeEnumRef<T>();

			clone.Copy(this);
			return clone;
		}

		/// <summary>
		/// Copy a ThemeEnumRef
		/// </summary>
		/// <param name="sourceRef">ThemeEnumRef to copy.</param>
		public void Copy(ThemeEnumRef<T> sourceRef)
		{
			SetVal = sourceRef.SetVal;
			_curVal = sourceRef.CurVal;
			_dfltVal = sourceRef._dfltVal;
		}

		/// <summary>
		/// Update the current return value.
		/// </summary>
		/// <param name="parentRef">Parent enum reference to use if this one is not set.</param>
		public void UpdateCurVal(ThemeEnumRef<T>? parentRef)
		{
			if (SetVal.HasValue)
			{
				_curVal = SetVal.Value;
			}
			else if (parentRef.HasValue)
			{
				_curVal = parentRef.Value.CurVal;
			}
		}

		/// <summary>
		/// Load an XML node which contains the Enum node data to populate this Enum reference.
		/// </summary>
		/// <param name="node">XML node to load the Enum reference from.</param>
		public void Load(XPathNavigator node)
		{
			// Unlike the other references, a missing attribute still yields an explicit value,
			// which is the parser's fallback of 0, so loading the element always sets SetVal.
			SetVal = (T)TextConverter.Enum(typeof(T), node.GetAttribute(keyValue, string.Empty), 0);
		}

		/// <summary>
		/// Save an XML node which will contain the Enum string reference data.
		/// </summary>
		/// <param name="outputWriter">XmlWriter into which to save the Enum reference.</param>
		/// <param name="nodeName">Name of the node into which the Enum reference will be saved.</param>
		public void Save(XmlWriter outputWriter, string nodeName)
		{
			if (SetVal.HasValue)
			{
				outputWriter.WriteStartElement(nodeName);
				outputWriter.WriteAttributeString(keyValue, SetVal.Value.ToString());
				outputWriter.WriteEndElement();
			}
		}

	#endregion
	}
}
