/*
 * Attribute that attaches an optional ignore switch, a free tag, a display-name override, a
 * description resource key and category flags to classes, structs, methods and properties. Each
 * constructor sets only some fields and leaves the rest at their unset defaults: false, boxed int
 * 0, null and zero flags. Override can later fill those gaps from a second attribute without
 * replacing anything already set here.
 */
using System;

namespace PelteMex.AseActionCommon
{

	//the property attributes for programmer's use
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property,
	 //do not allow multiple instances	
	 AllowMultiple = false)]
	public sealed class ActionAttr : Attribute
	{
		bool _ignore = false;
		/// <summary>
		/// Defaults to a boxed int 0, which Override treats as the only unset tag value.
		/// </summary>
		object _tag = 0;	//programmer's tag	
		string _nameOverride = null;
		string _descriptionKey = null;
		ActionCategory _categories = 0;

		public bool Ignore { get { return _ignore; } }

		public object Tag { get { return _tag; } }

		public string NameOverride { get { return _nameOverride; } }

		public string DescriptionKey { get { return _descriptionKey; } }

		public ActionCategory Categories { get { return _categories; } }

		public ActionAttr(bool ignore)
		{
			_ignore = ignore;
		}

		public ActionAttr(object tag)
		{
			_tag = tag;
		}

		public ActionAttr(string descriptionKey)
		{
			_descriptionKey = descriptionKey;
		}

		public ActionAttr(object tag, string descriptionKey)
		{
			_tag = tag; _descriptionKey = descriptionKey;
		}

		public ActionAttr(object tag, string descriptionKey, ActionCategory categories)
		{
			_tag = tag; _descriptionKey = descriptionKey;
			_categories = categories;
		}

		public ActionAttr(ActionCategory categories)
		{
			_categories = categories;
		}

		/// <summary>
		/// A call with a single string binds to the one-argument descriptionKey constructor rather
		/// than this one, because C# prefers the overload with no optional parameters.
		/// </summary>
		public ActionAttr(string strDescriptionKey, ActionCategory enCategory = ActionCategory.None)
		{
			_descriptionKey = strDescriptionKey;
			_categories = enCategory;
		}

		public ActionAttr(string descriptionKey, ActionFlags flags)
		{
			// The flags are stored as the tag, so Tag returns them as a boxed ActionFlags.
			_descriptionKey = descriptionKey; _tag = flags;
		}

		public ActionAttr(string descriptionKey, ActionFlags flags, ActionCategory categories)
		{
			_descriptionKey = descriptionKey; _tag = flags;
			_categories = categories;
		}

		public ActionAttr(string nameOverride, string descriptionKey)
		{
			_nameOverride = nameOverride; _descriptionKey = descriptionKey;
		}

		public ActionAttr(string nameOverride, string descriptionKey, ActionCategory categories)
		{
			_nameOverride = nameOverride; _descriptionKey = descriptionKey;
			_categories = categories;
		}

		public ActionAttr(object tag, string nameOverride, string descriptionKey, ActionCategory categoryFlags)
		{
			_tag = tag;
			_nameOverride = nameOverride;
			_descriptionKey = descriptionKey;
			_categories = categoryFlags;
		}

		public void Override(ActionAttr other)
		{
			// Fills only unset fields from other and never clears a set one; a null other changes
			// nothing.
			if (other == null)
			{
				return;
			}

			// apply around all public properties that can be overridden
			if (other._categories != 0 && _categories == 0)
			{
				_categories = other._categories;
			}

			if (other._ignore && !_ignore)
			{
				_ignore = other._ignore;
			}

			int unsetTag = 0;
			// Only a boxed int equal to 0 counts as unset; a null tag or an enum zero is treated
			// as set, so a null tag stays null while a tag of 0 takes a PowerUser tag from other.
			if (!unsetTag.Equals(other._tag) && unsetTag.Equals(_tag))
			{
				_tag = other._tag;
			}

			if (other._nameOverride != null && other._nameOverride.Length > 0)
			{
				if (_nameOverride == null || _nameOverride.Length == 0)
				{
					_nameOverride = other._nameOverride;
				}
			}

			if (other._descriptionKey != null && other._descriptionKey.Length > 0)
			{
				if (_descriptionKey == null || _descriptionKey.Length == 0)
				{
					_descriptionKey = other._descriptionKey;
				}
			}
		}
	}
}
