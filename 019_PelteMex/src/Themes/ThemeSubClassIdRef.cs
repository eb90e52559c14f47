using System;

using PelteMex.Core;
using System.Xml;
using System.Xml.XPath;

namespace PelteMex.Themes
{
	/// <summary>
	/// Theme class sub-class ID reference object, used by the theme's property helper.
	/// </summary>
	public struct ThemeSubClassIdRef
	{
		#region Data Members

		private const string keyGroup = "Group";
		private const string keySubGroup = "Subgroup";
		private const string keyId = "Id";

		private ITheme _theme;
		private IThemeSubClass _subClass;
		private ThemeSubClassId _subClassId;

		/// <summary>
		/// Object theme class type.
		/// </summary>
		public ThemeClassType ClassType;

		#endregion

		#region Exported Functions

		public ITheme Theme
		{
			get { return _theme; }
			set
			{
				_theme = value;
				QueryThemeForSubClass();
			}
		}

		public IThemeSubClass SubClass
		{
			get { return _subClass; }
		}

		public ThemeSubClassId SubClassId
		{
			get { return _subClassId; }
			set
			{
				_subClassId = value;
				QueryThemeForSubClass();
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construct a new instance of a subclass id with the defined values.
		/// </summary>
		/// <param name="theme">Object theme.</param>
		/// <param name="classType">Object theme class type.</param>
		/// <param name="subClassId">Object theme subclass id.</param>
		public ThemeSubClassIdRef(ITheme theme, ThemeClassType classType, ThemeSubClassId subClassId)
		{
			_theme = theme;
			ClassType = classType;

			_subClass = null;
			_subClassId = subClassId;
			// Resolves the subclass at once when both a theme and a class for ClassType exist;
			// otherwise _subClass stays null.
			QueryThemeForSubClass();
		}

		#endregion

		#region Operators

		/// <summary>
		/// Implicitly convert a theme subclass id reference structure to a subclass id value.
		/// </summary>
		/// <param name="idRef">Theme subclass id reference structure to implicitly convert.</param>
		/// <returns>Theme subclass id equivalent to the source ref.</returns>
		public static implicit operator ThemeSubClassId(ThemeSubClassIdRef idRef)
		{
			return idRef.SubClassId;
		}

		/// <summary>
		/// Implicitly convert a theme subclass id value to a subclass id reference structure.
		/// </summary>
		/// <param name="idVal">Theme subclass id to implicitly convert.</param>
		/// <returns>Theme subclass id reference structure equivalent to the supplied value.</returns>
		public static implicit operator ThemeSubClassIdRef(ThemeSubClassId idVal)
		{
			// The result has no theme and a placeholder class type, so SubClass stays null until a
			// theme is assigned.
			return new ThemeSubClassIdRef(null, ThemeClassType.MAX_THEME_CLASS, idVal);
		}

		#endregion

		#region Load/Save Functions

		/// <summary>
		/// Copy ThemeSubClassIdRef data from another instance
		/// </summary>
		/// <param name="sourceRef">Theme subclass id reference from which to copy*</param>
		public void Copy(ThemeSubClassIdRef sourceRef)
		{
			// Assigning Theme runs a lookup with the old ClassType and id; the fields copied on
			// the following lines then overwrite that result.
			Theme = sourceRef.Theme;
			ClassType = sourceRef.ClassType;
			_subClass = sourceRef._subClass;
			_subClassId = sourceRef._subClassId;
		}

		/// <summary>
		/// Load ThemeSubClassIdRef data from an XML node.
		/// </summary>
		/// <param name="node">XML node from which to load data.</param>
		public void Load(XPathNavigator node)
		{
			// Missing or unparsable attributes fall back to the Generic group and 0 for both
			// numbers.
			_subClassId.Group = (ThemeSubClassGroup)TextConverter.Enum(typeof(ThemeSubClassGroup), node.GetAttribute(keyGroup, string.Empty), ThemeSubClassGroup.Generic);
			_subClassId.SubGroupId = TextConverter.Int(node.GetAttribute(keySubGroup, string.Empty), 0);
			_subClassId.SubClassId = TextConverter.Int(node.GetAttribute(keyId, string.Empty), 0);
			QueryThemeForSubClass();
		}

		/// <summary>
		/// Save ThemeSubClassIdRef data to an XML node.
		/// </summary>
		/// <param name="outputWriter">XmlWriter into which to save data.</param>
		/// <param name="nodeName">Name of node in which to save data.</param>
		public void Save(XmlWriter outputWriter, string nodeName)
		{
			outputWriter.WriteStartElement(nodeName);
			outputWriter.WriteAttributeString(keyGroup, _subClassId.Group.ToString());
			outputWriter.WriteAttributeString(keySubGroup, _subClassId.SubGroupId.ToString());
			outputWriter.WriteAttributeString(keyId, _subClassId.SubClassId.ToString());
			outputWriter.WriteEndElement();
		}

		/// <summary>
		/// Query the theme using the current members to populate the class type with the hold
		/// on to the queried class if so directed.
		/// </summary>
		private void QueryThemeForSubClass()
		{
			// With no theme, or no class for ClassType, any previously resolved _subClass is kept
			// rather than cleared.
			if (_theme == null)
			{
				return;
			}
			IThemeClass theClass = _theme.Classes[ClassType];
			if (theClass != null)
			{
				_subClass = theClass.GetSubClass(_subClassId);
			}
		}

		#endregion
	}
}
