using System;
using System.Collections;
using System.Resources;
using System.Reflection;

namespace PelteMex.AseActionCommon
{
	[AttributeUsage(AttributeTargets.Field,
	 //do not allow multiple instances	
	 AllowMultiple = false,
	 Inherited = true)]
	public sealed class CategoryAttr : Attribute
	{
		string _nameKey;
		string _groupKey;

		public string NameKey { get { return _nameKey; } }

		public string GroupKey { get { return _groupKey; } }

		/// <summary>
		/// Looks up the CategoryGroupAttr on the given group's enum field to store its name key.
		/// </summary>
		public CategoryAttr(string nameKey, CategoryGroup group)
		{
			_nameKey = nameKey;

			// GetName returns null for a value with no named member, and GetField then throws, so
			// group must be a defined CategoryGroup member.
			FieldInfo groupFieldInfo = typeof(CategoryGroup).GetField(Enum.GetName(typeof(CategoryGroup), group));
			if (groupFieldInfo != null)
			{
				CategoryGroupAttr[] catGroupAttributes = (CategoryGroupAttr[])groupFieldInfo.GetCustomAttributes(typeof(CategoryGroupAttr), false);
				if (catGroupAttributes != null)
				{
					// GetCustomAttributes returns an empty array rather than null, so a group
					// member without CategoryGroupAttr throws here.
					_groupKey = catGroupAttributes[0].NameKey;
				}
			}
		}

		//don't allow no-arg
		private CategoryAttr()
		{
		}
	}
	[AttributeUsage(AttributeTargets.Field,
	 AllowMultiple = false)
	]
	public sealed class CategoryGroupAttr : Attribute
	{
		string _nameKey;

		public string NameKey { get { return _nameKey; } }

		public CategoryGroupAttr(string nameKey)
		{
			_nameKey = nameKey;
		}

		public CategoryGroupAttr()
		{
		}
	}

	/// <summary>
	/// Class to convert the CategoryFlags from IActionAtom into an array of strings.
	///	To use this class, a flag must found the CategoryFlags enum as avaliable to be
	///	converted into a string.
	/// </summary>
	public static class CategoryConverter
	{

		/// <summary>
		/// Created lazily on first lookup, with no locking.
		/// </summary>
		static ResourceManager _resourceManager = null;

		/// <summary>
		/// Method that converts the CategoryFlags into an array of strings.
		/// </summary>
		/// <param name="flags">IActionAtoms CategoryFlags</param>
		/// <returns>String array of the strings found in the CategoryFlag parameter.</returns>
		public static string[] ToStringArray(ActionCategory flags)
		{
			// fetch all possible flags			
			ArrayList flagNames = new ArrayList();
			Type enumType = typeof(ActionCategory);
			foreach (ActionCategory flag in System.Enum.GetValues(typeof(ActionCategory)))
			{
				// A zero-valued member never matches, so it is never listed.
				if ((flags & flag) != 0)
				{
					FieldInfo flagFieldInfo = enumType.GetField(Enum.GetName(typeof(ActionCategory), flag));
					if (flagFieldInfo != null)
					{
						CategoryAttr[] flagArray = (CategoryAttr[])flagFieldInfo.GetCustomAttributes(typeof(CategoryAttr), false);
						if (flagArray != null && flagArray.Length > 0)
						{
							// fetch the nice name from the attribute
							string strValue = GetResourceString(flagArray[0].NameKey, null);

							//add nice name to the array
							flagNames.Add(strValue);
						}
					}
				}
			}

			// Callers get null rather than an empty array when no flag yields a name.
			if (flagNames.Count == 0)
            {
				return null;
            }

			// return the list of nice names
			string[] stringArray = new string[flagNames.Count];
			flagNames.CopyTo(stringArray);
			return stringArray;
		}

		/// <summary>
		/// Returns defVal when the key is null, the resource is missing, or the lookup throws.
		/// </summary>
		public static string GetResourceString(string keyVal, string defVal)
		{
			if (_resourceManager == null)
			{
					// Resources are looked up through the CategoryAttr type, so category names
					// must sit in the resources tied to that type.
					_resourceManager = new ResourceManager(typeof(CategoryAttr));
			}
			string strVal = null;
			if (_resourceManager != null && keyVal != null)
			{
				try
				{
					strVal = _resourceManager.GetString(keyVal);
				}
				catch
				{
				}
			}

			if (strVal == null)
			{
				return defVal;
			}
			return strVal;

		}
	}

	/// <summary>
	/// Lists enum members in Enum.GetNames order, leaving out those marked Hidden; the names and
	/// the values lists stay index-aligned.
	/// </summary>
	public class ActionValueEnum
	{
		// get enum value names
		public static string[] ToNameArray(Type actionValueEnum)
		{
			ArrayList flagNames = new ArrayList();

			// A null or non-enum type gives an empty array, not null.
			if (actionValueEnum == null || actionValueEnum.IsEnum == false) { return (string[])flagNames.ToArray(typeof(string)); }

			string[] enumNames = Enum.GetNames(actionValueEnum);
			foreach (string enumName in enumNames)
			{

				EnumValueFlagAttr[] enumValueFlags = (EnumValueFlagAttr[])
				 actionValueEnum.GetField(enumName).GetCustomAttributes(typeof(EnumValueFlagAttr), false);

				if (enumValueFlags == null || enumValueFlags.Length == 0 ||
					(enumValueFlags[0].EnumValueFlags & EnumValueFlags.Hidden) == 0)
				{
					flagNames.Add(enumName);
				}
			}

			return (string[])flagNames.ToArray(typeof(string));
		}

		// get enum value array
		public static Array ToValueArray(Type actionValueEnum)
		{
			ArrayList flagValues = new ArrayList();

			if (actionValueEnum == null || actionValueEnum.IsEnum == false) { return flagValues.ToArray(); }

			string[] enumNames = Enum.GetNames(actionValueEnum);
			foreach (string enumName in enumNames)
			{

				EnumValueFlagAttr[] enumValueFlags = (EnumValueFlagAttr[])
				 actionValueEnum.GetField(enumName).GetCustomAttributes(typeof(EnumValueFlagAttr), false);

				if (enumValueFlags == null || enumValueFlags.Length == 0 ||
					(enumValueFlags[0].EnumValueFlags & EnumValueFlags.Hidden) == 0)
				{
					// Parsing by name matters when aliases exist: each name maps to its own value.
					flagValues.Add(Enum.Parse(actionValueEnum, enumName));
				}
			}

			return flagValues.ToArray();
		}
	}

    /// <summary>
    /// Marks single enum members, for example as Hidden, so they are left out of the lists above.
    /// </summary>
    public sealed class EnumValueFlagAttr : Attribute
    {
        /// <summary>
        /// The flags used for this Enum value
        /// </summary>
        public EnumValueFlags EnumValueFlags { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="flags"></param>
        public EnumValueFlagAttr(EnumValueFlags flags)
        {
            this.EnumValueFlags = flags;
        }

    }
}
