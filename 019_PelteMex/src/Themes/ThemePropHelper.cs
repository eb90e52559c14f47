using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.Themes
{
	/// <summary>
	/// Theme property helper class which offers editing functionality
	/// </summary>
	public class ThemePropHelper : ThemeProp
	{
		#region Data Members

		/// <summary>
		/// Theme property XML node name.
		/// </summary>
		public const string XML_NODE_NAME = "ThemeProp";

		private IThemeable _themeable;
		private IThemeClass _class;
		private ThemeClassType _classType;
		private ThemeSubClassIdRef _subClassId;
		private bool _inAttach = false;

		#region XML Load/Save Keys

		/// <summary>
		/// XML subclass specification node key.
		/// </summary>
		private const string keySubClassId = "Id";
		/// <summary>
		/// XML shape node key.
		/// </summary>
		private const string keyShape = "Shape";
		/// <summary>
		/// XML background color node key.
		/// </summary>
		private const string keyBgColor = "BgClr";
		/// <summary>
		/// XML background gradient node key.
		/// </summary>
		private const string keyBgGradient = "BgGrad";
		/// <summary>
		/// XML background gradient color node key.
		/// </summary>
		private const string keyBgGradientColor = "BgGradClr";
		/// <summary>
		/// XML border color node key.
		/// </summary>
		private const string keyBorderColor = "BorderClr";
		/// <summary>
		/// XML border width node key.
		/// </summary>
		private const string keyBorderWidth = "BorderW";
		/// <summary>
		/// XML border style node key.
		/// </summary>
		private const string keyBorderStyle = "BorderStyle";
		/// <summary>
		/// XML font color node key.
		/// </summary>
		private const string keyFontColor = "FontClr";
		/// <summary>
		/// XML font background color node key.
		/// </summary>
		private const string keyFontBgColor = "FontBgClr";
		/// <summary>
		/// XML font size node key.
		/// </summary>
		private const string keyFontSize = "FontSz";
		/// <summary>
		/// XML font face node key.
		/// </summary>
		private const string keyFontFace = "FontFace";
		/// <summary>
		/// XML font style node key.
		/// </summary>
		private const string keyFontStyle = "FontStyle";

		#endregion

		#endregion

		#region Data Access

		/// <summary>
		/// Copies the themeable, subclass reference and base property values from the source, then
		/// re-attaches only when the group, subgroup or subclass number differs from before the
		/// copy.
		/// </summary>
		public void Copy(ThemePropHelper source)
		{
			_themeable = source._themeable;
			// ThemeSubClassIdRef is a struct, so this is a snapshot of the old id; the comparison
			// below needs it because _subClassId.Copy overwrites the field in place.
			var prevSubClassId = _subClassId;
			_subClassId.Copy(source._subClassId);
			base.Copy(source);
			if (prevSubClassId.SubClassId.SubClassId != _subClassId.SubClassId.SubClassId ||
				prevSubClassId.SubClassId.SubGroupId != _subClassId.SubClassId.SubGroupId ||
				prevSubClassId.SubClassId.Group != _subClassId.SubClassId.Group)
			{
				OnSubClassIdChange();
			}
		}

		/// <summary>
		/// Hides the base Theme so that a theme change also re-resolves the subclass and the class
		/// for this helper's class type.
		/// </summary>
		public new ITheme Theme
		{
			get { return _theme; }
			set
			{
				// The subclass reference must get the new theme first so it looks up its subclass
				// in that theme before the attach below.
				_subClassId.Theme = value;
				base.Theme = value;
				OnSubClassIdChange();
				// Reads _theme after base.Theme has assigned it; a null value would throw here.
				_class = _theme.Classes[_classType];
			}
		}

		/// <summary>
		/// Setting the id keeps this helper's theme and class type and takes only the id part of
		/// the value. Then it clears the values, re-attaches to the new subclass and notifies the
		/// themeable once.
		/// </summary>
		public ThemeSubClassIdRef SubClassId
		{
			get { return _subClassId; }
			set
			{
				_subClassId.SubClassId = value.SubClassId;
				// Reset comes before the attach so values from the old subclass do not carry over
				// into the new one.
				Reset();
				OnSubClassIdChange();
				OnPropValChanged();
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new theme property helper instance with the supplied states.
		/// </summary>
		/// <param name="themeable">Themeable object which this property helper will populate.</param>
		/// <param name="theme">The theme this property helper will query for properties.</param>
		/// <param name="classType">The theme class type which this will query.</param>
		/// <param name="subClassId">ID of the subclass this instance will query for.</param>
		public ThemePropHelper(IThemeable themeable, ITheme theme, ThemeClassType classType, ThemeSubClassId subClassId) : base(theme, null)
		{
			// _theme is set directly here, and _class is resolved before the subclass reference is
			// built, because OnSubClassIdChange needs both.
			_themeable = themeable;
			_theme = theme;
			_classType = classType;
			_class = _theme.Classes[_classType];
			_subClassId = new ThemeSubClassIdRef(theme, classType, subClassId);
			OnSubClassIdChange();
		}

		#endregion

		#region Load/Save Functions

		/// <summary>
		/// Load the property helper attributes from an XPathNavigator object that
		/// supports xpath navigation
		/// </summary>
		/// <param name="nodeNavigable">Object which supports xpath navigation to the prop helper node</param>
		public void Load(IXPathNavigable nodeNavigable)
		{
			// Values not named in the XML fall back to their defaults, because everything is
			// cleared before the child elements are read.
			Reset();
			var element = nodeNavigable.CreateNavigator().SelectChildren(XPathNodeType.Element);
			while (element.MoveNext())
			{
				var node = element.Current;
				// Element names are matched without regard to case. Unknown elements are skipped,
				// and a repeated element is simply loaded again over the same value.
				if (String.Equals(node.Name, keySubClassId, StringComparison.OrdinalIgnoreCase))
				{
					_subClassId.Load(node);
				}
				else if (String.Equals(node.Name, keyShape, StringComparison.OrdinalIgnoreCase))
				{
					_Shape.Load(node);
				}
				else if (String.Equals(node.Name, keyBgColor, StringComparison.OrdinalIgnoreCase))
				{
					_BgColor.Load(node);
				}
				else if (String.Equals(node.Name, keyBgGradient, StringComparison.OrdinalIgnoreCase))
				{
					_BgGradient.Load(node);
				}
				else if (String.Equals(node.Name, keyBgGradientColor, StringComparison.OrdinalIgnoreCase))
				{
					_BgGradientColor.Load(node);
				}
				else if (String.Equals(node.Name, keyBorderColor, StringComparison.OrdinalIgnoreCase))
				{
					_BorderColor.Load(node);
				}
				else if (String.Equals(node.Name, keyBorderWidth, StringComparison.OrdinalIgnoreCase))
				{
					_BorderWidth.Load(node);
				}
				else if (String.Equals(node.Name, keyBorderStyle, StringComparison.OrdinalIgnoreCase))
				{
					_BorderStyle.Load(node);
				}
				else if (String.Equals(node.Name, keyFontColor, StringComparison.OrdinalIgnoreCase))
				{
					_fontColor.Load(node);
				}
				else if (String.Equals(node.Name, keyFontBgColor, StringComparison.OrdinalIgnoreCase))
				{
					_fontBgColor.Load(node);
				}
				else if (String.Equals(node.Name, keyFontSize, StringComparison.OrdinalIgnoreCase))
				{
					_fontSize.Load(node);
				}
				else if (String.Equals(node.Name, keyFontFace, StringComparison.OrdinalIgnoreCase))
				{
					_fontFamily.Load(node);
				}
				else if (String.Equals(node.Name, keyFontStyle, StringComparison.OrdinalIgnoreCase))
				{
					_fontStyle.Load(node);
				}
			}
			// The subclass is attached only once, after all elements are read, so the loaded
			// subclass id takes effect even when it appears after the value elements.
			OnSubClassIdChange();
		}

		/// <summary>
		/// Save the property helper attributes to an XmlWriter object to output properly 
		/// formatted XML.
		/// </summary>
		/// <param name="outputWriter">Object which supports XmlWriter output interface</param>
		public void Save(XmlWriter outputWriter)
		{
			outputWriter.WriteStartElement(XML_NODE_NAME);

			// Each value writes its element only when it holds an explicit setting, so inherited
			// values are not stored. The subclass id is always written.
			_subClassId.Save(outputWriter, keySubClassId);
			_Shape.Save(outputWriter, keyShape);
			_BgColor.Save(outputWriter, keyBgColor);
			_BgGradient.Save(outputWriter, keyBgGradient);
			_BgGradientColor.Save(outputWriter, keyBgGradientColor);
			_BorderColor.Save(outputWriter, keyBorderColor);
			_BorderWidth.Save(outputWriter, keyBorderWidth);
			_BorderStyle.Save(outputWriter, keyBorderStyle);
			_fontColor.Save(outputWriter, keyFontColor);
			_fontBgColor.Save(outputWriter, keyFontBgColor);
			_fontSize.Save(outputWriter, keyFontSize);
			_fontFamily.Save(outputWriter, keyFontFace);
			_fontStyle.Save(outputWriter, keyFontStyle);

			outputWriter.WriteEndElement();	// prop helper element
		}

		#endregion

		#region Exported Functions

		/// <summary>
		/// Retrieve the Atom.TextFormatting structure associated with this theme property()
		/// </summary>
		/// <returns>Atom.TextFormatting structure associated with this object properties</returns>
		public TextFormatting GetTextFormatting()
		{
			if (_subClassId.SubClass != null)
			{
				return _subClassId.SubClass.GetTextFormatting(this);
			}
			// With no resolved subclass, formatting comes from the theme alone.
			return IThemeHelper.GetTextFormatting(_theme, null, this);
		}

		/// <summary>
		/// Retrieve the size of the specified part
		/// </summary>
		/// <param name="partIdx">Part index for which to query</param>
		/// <param name="dim">Dimension of the part to retrieve</param>
		/// <returns>size in pixels of the specified part dimension</returns>
		public int GetPartSize(int partIdx, ThemePartDimension dim)
		{
			// A subclass part takes priority over the class part. A missing part, or a missing
			// subclass and class, gives 0.
			if (_subClassId.SubClass == null && _class == null)
			{
				return 0;
			}
			if (_subClassId.SubClass != null && _subClassId.SubClass.Parts[partIdx] != null)
			{
				return _subClassId.SubClass.GetPartDimension(partIdx, dim);
			}
			if (_class != null && _class.Parts[partIdx] != null)
			{
				return _class.Parts[partIdx].GetDimension(dim);
			}
			return 0;
		}

		/// <summary>
		/// Quickly update an existing (ie already had its SubClassId assigned) property helper 
		/// with fill data and a reference to a generic subclass.  This assumes the property
		/// helper has its subclassID and theme both assigned previously as this method doesn't
		/// check for their existence before setting the generic subclass id.  This should be
		/// used when trying to draw dynamic themeables rather than the standard themeables.
		/// </summary>
		public void QuickStyle(ShapeType shapeType, Color bgColor, Color borderColor,
			int borderWidth, ThemeGradient gradient, Color gradientColor)
		{
			// direct set of the subclass id means we don't worry about getting called to 
			// expose its properties.  instead the call to set SubClass directly will 
			// get called from the subclassid's setter.
			//
			SubClassId = new ThemeSubClassId(ThemeSubClassGroup.Generic, 0, 0);
			// set just the properties we care about
			Shape = shapeType;
			BgColor = bgColor;
			BorderColor = borderColor;
			BorderWidth = borderWidth;
			BgGradient = gradient;
			BgGradientColor = gradientColor;
		}

		#region AAC Clipping Functions

		/// <summary>
		/// retrieve the clipped rectangle of a given content type for the passed in rectangle.
		/// </summary>
		/// <param name="rectType">Clip area to retrieve.</param>
		/// <param name="rect">Rectangle to clip with.</param>
		/// <returns>Clipped rectangle</returns>
		public Rectangle GetRect(ThemeRect rectType, Rectangle rect)
		{
			return GetRect(rectType, ThemeClipContent.Fit, rect);
		}

		/// <summary>
		/// retrieve the clipped rectangle of a given content type for the passed in rectangle.
		/// </summary>
		/// <param name="rectType">Clip area to retrieve.</param>
		/// <param name="clipContent">Type of clipping to perform.</param>
		/// <param name="rect">Rectangle to clip with.</param>
		/// <returns>Clipped rectangle</returns>
		public Rectangle GetRect(ThemeRect rectType, ThemeClipContent clipContent, Rectangle rect)
		{
			// Without a resolved subclass, and for any clip mode other than Fit, the rectangle is
			// returned unchanged.
			if (_subClassId.SubClass == null)
			{
				return rect;
			}
			if (clipContent == ThemeClipContent.Fit)
			{
				return _subClassId.SubClass.GetRect(rectType, rect, this);
			}
			return rect;
		}

		#endregion

		#endregion

		#region Protected Functions

		/// <summary>
		/// Update all properties because of a subclass change.
		/// </summary>
		protected void OnSubClassIdChange()
		{
			// _inAttach holds back themeable notifications while the subclass pushes its values
			// in, so a single attach does not send one update per property.
			if (_subClassId.SubClass != null)
			{
				_inAttach = true;
				_subClassId.SubClass.AttachProp(this);
				_inAttach = false;
			}
		}

		/// <summary>
		/// Called when a property is updated.
		/// </summary>
		protected override void OnPropValChanged()
		{
			// Only changes made outside an attach reach the themeable; _themeable must be non-null
			// here.
			if (!_inAttach)
			{
				_themeable.ThemePropUpdated();
			}
		}

		#endregion
	}
}
