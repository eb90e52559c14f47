using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using DataManager;

namespace ProjectSys
{
	/// <summary>
	/// Represents a set of commonly used MPS content properties
	/// </summary>
	public class ContentPropertyList : ICloneable
	{
		//------------------------------------------------------
		// Enums
		//------------------------------------------------------
		public enum Type
		{
			Target = 0,
			//
			// ISO Dates (UTC)
			// 
			CreatedAt,
			CreatedBy,                  // UserName/Computer name
			CreatedWith,                // Application/version
			ModifiedAt,
			ModifiedBy,                 // UserName/Computer name
			ModifiedWith,               // Application/version
			//
			Description,
			DeveloperKey,
			Categories,					// Comma-delimited list of categories to be shown as tags when sharing to Vocab Co-op
			Tags,						// Comma-delimited list of tags that this content has
			//
			// Project info
			//
			ProjectFileType,			// empty or .nl4
			ProjectOpenAction,			// Literal | File | PiccellID
			ProjectOpenActionWhen,		// Always | NextTime
			ProjectOpenPage,			// Page file name or PiccellID
			//
			HelpText,
			ProjectOwner,
			ProjectSku,                 // see ProjectSku.cs
			Version,                    // see ProjectVersions.cs
			FromVersion,
			FromFile,
			//
			NonAccessible,              // 0 | 1
			ContentType,				// Embedded | External
			ContentVersion,				// Format version of content files (NL5 only), starts at VERSION_NL5_STRUCTURE
			ProductId,					// The Id of the product this content is designed for
			ProductUrl,					// The URL of the product this content is designed for
			//
			// New assessment properties
			//
			HasCompletion,				// Whether the content has a "finish" action (true||false)
			HasScore,					// Whether the content has a score (true||false)
			HasPerfEvents,              // Whether the content generates a performance event (true||false)
			EmbedSymbols,				// Whether to embed library symbols when package is zipped (true||false)
			//
			SmallPageThumbnails,		// If true (i.e. Slim), use a small thumbnail to view pages in the Project Explorer (true||false)
			DefaultPageSize,			// Default page canvas size for new pages (width,height)
			SourceType,					// What the content was made for (e.g. Print)
			TemplateSize,				// Page size the content was created with (widthxheight)
			/// <summary>
			/// Marks the end of the list; new property types must go before it.
			/// </summary>
			MAX_PROPERTY,
		};

		//------------------------------------------------------
		// Data Members
		//------------------------------------------------------
		private PropertyList _propList = null;

		//------------------------------------------------------
		// Constructors/Destructor
		//------------------------------------------------------
		public ContentPropertyList()
		{
			_propList = new PropertyList();
		}

		public ContentPropertyList(PropertyList propList)
		{
			// The given list is cloned, so later changes to it do not reach this object.
			_propList = propList.Clone();
		}

		public PropertyList PropertyList { get { return _propList; } }

		//------------------------------------------------------
		// Indexer
		//------------------------------------------------------
		public string this[Type type]
		{
			get
			{
				string value;
				// Keys are the enum member names, so renaming a member loses its stored values.
				if (_propList.TryGetValue(type.ToString(), out value) == false)
					return String.Empty;
				return value;
			}

			set
			{
				_propList[type.ToString()] = value;
			}
		}

		//------------------------------------------------------
		// I/O Methods
		//------------------------------------------------------
		public void Load(BinaryReader reader)
		{
			_propList.Load(reader);
		}

		public void Load(XPathNavigator node)
		{
			_propList.Load(node);
		}

		public void Save(BinaryWriter writer)
		{
			_propList.Save(writer);
		}

		public void Save(XmlWriter outputWriter)
		{
			_propList.Save(outputWriter);
		}

		public string[] GetCategories()
		{
			string categories = this[Type.Categories];
			if (string.IsNullOrEmpty(categories))
				return null;

			// Split no-empty - so we won't get empty array even if empty entry 
			string[] cats = categories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (cats == null || cats.Length == 0)
				return null;

			List<string> catList = new List<string>();
			foreach (var c in cats)
			{
				if (NameValidator.NameIsValid(NameValidator.Type.NoStartChars, c) == true) // ignore entries that don't start with a letter/digit
					catList.Add(c);
			}

			// Returns null instead of an empty array when nothing valid remains.
			if (catList.Count <= 0)
				return null;

			return catList.ToArray();
		}

		//------------------------------------------------------
		// Overrides
		//------------------------------------------------------

		// IClonable
		public ContentPropertyList Clone()
		{
			return new ContentPropertyList(_propList);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
