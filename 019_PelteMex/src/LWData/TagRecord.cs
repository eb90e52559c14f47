namespace PelteMex.LWData
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.XPath;
	using Brevity;
	using PelteMex.Interfaces;

	/// <summary>
	/// A single tag with its parents, children, references and labels.
	/// </summary>
	public class TagRecord : IExportable
	{
		private string _id;
		private List<string> _parentTags;
		private List<string> _childTags;
		private List<TagReference> _references;
		private List<LabelInLanguage> _languageLabels;
		private TagSourceEnum _tagSource;

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		public string Id
		{
			get => _id;
            set => _id = value;
        }

		/// <summary>
		/// Gets the parent tags.
		/// </summary>
		public List<string> Parents => _parentTags;

		/// <summary>
		/// Gets the child tags.
		/// </summary>
		public List<string> Children => _childTags;

		/// <summary>
		/// Gets the references.
		/// </summary>
		public List<TagReference> References => _references;

		/// <summary>
		/// Gets the labels.
		/// </summary>
		public List<LabelInLanguage> Labels => _languageLabels;

		/// <summary>
		/// Gets a value indicating whether this instance has children.
		/// </summary>
		/// <value><c>true</c> if this instance has children; otherwise, <c>false</c>.</value>
		public bool HasChildren
		{
			get
			{
				if (_childTags != null && _childTags.Count > 0)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the child named.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="tagManager">The tag manager.</param>
		/// <returns>TagID.</returns>
		public string GetChildNamed(string name, TagManager tagManager)
		{
			// Throws if the manager has no record for a child id? No: GetTagRecord returns null
			// for unknown ids, which are skipped. The match is on the current-language label,
			// ignoring case, and the first matching child wins.
			foreach (string childTagId in _childTags)
			{
				TagRecord subTag = tagManager.GetTagRecord(childTagId);
				if (subTag != null)
				{
					// LabelForLanguage falls back to English and then to the id, so a child with
					// no labels is matched by its id text.
					if (subTag.LabelForLanguage(LWDataManager.CurrentLanguageID).Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						return subTag.Id;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the type of the tag source.
		/// </summary>
		/// <value>The type of the tag source.</value>
		public TagSourceEnum TagSource
		{
			get => _tagSource;
			set => _tagSource = value;
		}

		/// <summary>
		/// Gets a value indicating whether [read only].
		/// </summary>
		/// <value><c>true</c> if [read only]; otherwise, <c>false</c>.</value>
		public bool ReadOnly
		{
			get
			{
				// Anything not user-made, Core or any other source, counts as read-only.
				if (_tagSource != TagSourceEnum.UserGenerated)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is core.
		/// </summary>
		/// <value><c>true</c> if this instance is core; otherwise, <c>false</c>.</value>
		public bool IsCore => _tagSource == TagSourceEnum.Core;



        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TagRecord"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="parents">The parents.</param>
        /// <param name="children">The children.</param>
        public TagRecord(string id, List<string> parents, List<string> children)
		{
			_id = id;
			// Lists passed in are kept, not copied, so the caller and this record share them
			// afterwards.
			if (parents == null)
			{
				_parentTags = new List<string>();
			}
			else
			{
				_parentTags = parents;
			}

			if (children == null)
			{
				_childTags = new List<string>();
			}
			else
			{
				_childTags = children;
			}

			_references = new List<TagReference>();
			_languageLabels = new List<LabelInLanguage>();

			// New records start as user-made; the loaders and the manager raise them to Core where
			// needed.
			_tagSource = TagSourceEnum.UserGenerated;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Determines whether the specified tag id has parent.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		/// <returns><c>true</c> if the specified tag id has parent; otherwise, <c>false</c>.</returns>
		public bool HasParent(string tagId)
		{
			return _parentTags.Contains(tagId);
		}

		/// <summary>
		/// Determines whether the specified tag id has child.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		/// <returns><c>true</c> if the specified tag id has child; otherwise, <c>false</c>.</returns>
		public bool HasChild(string tagId)
		{
			return _childTags.Contains(tagId);
		}

		/// <summary>
		/// Adds the parent.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		public void AddParent(string tagId)
		{
			// Parents and children are kept free of duplicates; the list checks use ordinal string
			// equality.
			if (!HasParent(tagId))
			{
				_parentTags.Add(tagId);
			}
		}

		/// <summary>
		/// Removes the parent.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		public void RemoveParent(string tagId)
		{
            // Removing an id that is absent does nothing. The matching link on the other record is
            // not touched here.
            _parentTags.Remove(tagId);
        }

		/// <summary>
		/// Adds the child.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		public void AddChild(string tagId)
		{
			if (!HasChild(tagId))
			{
				_childTags.Add(tagId);
			}
		}

		/// <summary>
		/// Removes the child.
		/// </summary>
		/// <param name="tagId">The tag id.</param>
		public void RemoveChild(string tagId)
		{
			_childTags.Remove(tagId);
		}

		/// <summary>
		/// Labels for language.
		/// </summary>
		/// <param name="langId">The lang id.</param>
		/// <returns>System.String.</returns>
		public string LabelForLanguage(LanguageID langId)
		{
			// Fallback order is the requested language, then English, then the id itself. For
			// example, a French lookup on a record with only a German label returns the id.
			foreach (LabelInLanguage labelInLanguage in _languageLabels)
			{
				if (labelInLanguage.LangId == langId)
				{
					return labelInLanguage.Label;
				}
			}

			// This stops the recursion: the English lookup never calls itself again.
			if (langId == LanguageID.English)
			{
				return Id;
			}

			// At most one extra call, because the English branch above always returns.
			return LabelForLanguage(LanguageID.English);
		}

		/// <summary>
		/// Sets the label for language.
		/// </summary>
		/// <param name="lang">The lang.</param>
		/// <param name="label">The label.</param>
		public void SetLabelForLanguage(LanguageID lang, string label)
		{
			// Keeps one label per language by overwriting an existing entry instead of adding a
			// second.
			foreach (LabelInLanguage labelInLanguage in _languageLabels)
			{
				if (labelInLanguage.LangId == lang)
				{
					labelInLanguage.Label = label;
					return;
				}
			}

			_languageLabels.Add(new LabelInLanguage(lang, label));
			return;
		}

		#endregion

		#region Tokenizer loading

		/// <summary>
		/// Loads the specified tokenizer.
		/// </summary>
		/// <param name="tokenizer">The tokenizer.</param>
		/// <param name="mgr">The MGR.</param>
		/// <returns>bool.</returns>
		internal bool Load(Tokenizer tokenizer, TagManager mgr)
		{
			// Reads statements until a lone period ends the record. Any statement that does not
			// start with an atom makes the load fail. Unknown atoms are skipped without consuming
			// their arguments.
			TokenType token;

			while ((token = tokenizer.GetToken()) != TokenType.Period)
			{
				if (token != TokenType.Atom)
				{
					return false;
				}

				string atom = tokenizer.Token;

				switch (atom)
				{
					case "Parents":
						{
							// Now read a list of 0 or more parent IDs, ending in a period
							token = tokenizer.GetToken();
							// The parent list may be empty, that is, a period right away. A comma
							// between strings is optional, because any token that is not a comma
							// is checked as the next string.
							while (token != TokenType.Period)
							{
								if (token != TokenType.String)
								{
									return false;
								}

								string parent = tokenizer.Token;

								// Add this guy as a parent
								AddParent(parent);

								// Get (ensure existance of) parent record 
								if (!mgr.HasTagRecord(parent))
								{
									mgr.AddTagRecord(parent);
								}

								TagRecord parentRecord = mgr.GetTagRecord(parent);
								if (parentRecord != null)
								{
									// Tell the parent that this guy is a child
									parentRecord.AddChild(_id);
								}

								// Next should be either a comma or a period
								if ((token = tokenizer.GetToken()) == TokenType.Comma)
								{
									token = tokenizer.GetToken();
								}
							}
						}

						break;

					case "Labels":

						// Each label is <spoken>:<string>, ending in a period
						token = tokenizer.GetToken();
						while (token != TokenType.Period)
						{
							if (token != TokenType.Atom)
							{
								return false;
							}

							// Language names must match LanguageID member names exactly; a
							// BadLanguage result rejects the whole record.
							LanguageID lang = LanguageFromString(tokenizer.Token);
							if (lang == LanguageID.BadLanguage)
							{
								return false;
							}

							if (tokenizer.GetToken() != TokenType.Colon)
							{
								return false;
							}

							if (tokenizer.GetToken() != TokenType.String)
							{
								return false;
							}

							SetLabelForLanguage(lang, tokenizer.Token);
							if ((token = tokenizer.GetToken()) == TokenType.Comma)
							{
								// Read past the comma
								token = tokenizer.GetToken();
							}
						}

						break;

					case "Source":
						// Get source
						token = tokenizer.GetToken();
						if (string.CompareOrdinal(tokenizer.Token, "UserGenerated") == 0)
						{
							_tagSource = TagSourceEnum.UserGenerated;
						}
						else if (string.CompareOrdinal(tokenizer.Token, "Core") == 0)
						{
							_tagSource = TagSourceEnum.Core;
						}
						else
						{
							_tagSource = (TagSourceEnum)Enum.Parse(typeof(TagSourceEnum), tokenizer.Token);
						}

						// Read the period ending the statement
						token = tokenizer.GetToken();
						break;
				}
			}

			return true;
		}

		#endregion

		#region Tokenizer saving

		/// <summary>
		/// Saves the specified tokenizer.
		/// </summary>
		/// <param name="tokenizer">The tokenizer.</param>
		/// <returns>bool.</returns>
		internal bool Save(Tokenizer tokenizer)
		{
			// Guid
			tokenizer.WriteAsString(_id);
			tokenizer.NewLine();

			// Parents
			if (_parentTags.Count > 0)
			{
				tokenizer.Write("  Parents  ");
				bool first = true;
				foreach (string parent in _parentTags)
				{
					if (!first)
					{
						tokenizer.Write(", ");
					}
					else
					{
						first = true;
					}

					tokenizer.WriteAsString(parent);
				}

				tokenizer.Write(".");
				tokenizer.NewLine();
			}

			// Labels
			if (_languageLabels.Count > 0)
			{
				tokenizer.Write("  Labels   ");
				bool first = true;

				foreach (LabelInLanguage labelInLanguage in _languageLabels)
				{
					if (!first)
					{
						tokenizer.Write(", ");
					}
					else
					{
						first = true;
					}

					tokenizer.Write(StringFromLanguage(labelInLanguage.LangId));
					tokenizer.Write(":");
					tokenizer.WriteAsString(labelInLanguage.Label);
				}

				tokenizer.Write(".");
				tokenizer.NewLine();
			}

			// Source
			tokenizer.Write("  Source   ");
			// Written by enum name, so the Source branch in Load can parse it back.
			tokenizer.Write(_tagSource.ToString());
			tokenizer.Write(".");
			tokenizer.NewLine();

			// End marker
			tokenizer.Write(".");
			tokenizer.NewLine();
			tokenizer.NewLine();
			return true;
		}

		#endregion

		#region Language conversion

		/// <summary>
		/// Languages the name of from.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>LangCode.</returns>
		private LanguageID LanguageFromString(string str)
		{
			// IsDefined is case-sensitive and also accepts numeric text that matches a defined
			// value.
			if (!Enum.IsDefined(typeof(LanguageID), str))
			{
				return LanguageID.BadLanguage;
			}

			return (LanguageID)Enum.Parse(typeof(LanguageID), str);
		}

		/// <summary>
		/// Strings the name of from language.
		/// </summary>
		/// <param name="languageId">The language identifier.</param>
		/// <returns>System.String.</returns>
		private string StringFromLanguage(LanguageID languageId)
		{
			return Enum.GetName(typeof(LanguageID), languageId);
		}

		#endregion

		/// <summary>
		/// Checks to see if the tag id has a tag of the specofied type and pointing to the object passed along.
		/// </summary>
		/// <param name="ttype">Tag type</param>
		/// <param name="tobj">Tagged object</param>
		/// <returns>True on success</returns>
		public bool HasTag(TagRefType ttype, object tobj)
		{
			foreach (TagReference tr in References)
			{
				// Objects are compared by reference, since the == here is on object.
				if (tr.TagType == ttype && tr.TagObject == tobj)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks to see if the tag id has a tag or tags of the specofied type.
		/// </summary>
		/// <param name="ttype">Tag type</param>
		/// <param name="tagged">Array that will be filled in with matching objects</param>
		/// <returns>True on success</returns>
		public bool GetTaggedOfType(TagRefType ttype, ref object[] tagged)
		{
			// Count up tags of interest
			int count = 0;
			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
				{
					++count;
				}
			}

			// With no match, tagged is left as the caller passed it.
			if (count == 0)
			{
				return false;
			}

			// One more pass to find all
			tagged = new object[count];
			int c = 0;
			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
				{
					tagged[c++] = tr.TagObject;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the tagged.
		/// </summary>
		/// <param name="tagged">The tagged.</param>
		/// <returns>bool.</returns>
		public bool GetTagged(ref TagReference[] tagged)
		{
			// Always succeeds; for an empty list it gives a zero-length array.
			tagged = new TagReference[References.Count];
			int c = 0;
			foreach (TagReference tr in References)
			{
				tagged[c++] = tr;
			}

			return true;
		}

		/// <summary>
		/// Determines whether [has reference type] [the specified ttype].
		/// </summary>
		/// <param name="ttype">The ttype.</param>
		/// <returns><c>true</c> if [has reference type] [the specified ttype]; otherwise, <c>false</c>.</returns>
		public bool HasReferenceType(TagRefType ttype)
		{
			if (References == null || References.Count == 0)
			{
				return false;
			}

			foreach (TagReference tr in References)
			{
				if (tr.TagType == ttype)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads one tagRecord element written by Save(XmlWriter). The length attributes are parsed
		/// but not used, so children are counted by the elements actually present. Label element
		/// names must be LanguageID names, or Enum.Parse throws.
		/// </summary>
		public void Load(IXPathNavigable TagRecordNode)
		{
			XPathNavigator nav = TagRecordNode.CreateNavigator();
			// A missing id attribute gives an empty id rather than null.
			_id = nav.GetAttribute("id", string.Empty);
			XPathNodeIterator it = nav.SelectChildren(XPathNodeType.Element);
			while (it.MoveNext())
			{
				if (string.Equals(it.Current.Name, "labels", StringComparison.Ordinal))
				{
					//language pairs
					int length = Convert.ToInt32(it.Current.GetAttribute("length", string.Empty));
					XPathNodeIterator nitLanguage = it.Current.SelectChildren(XPathNodeType.Element);
					while (nitLanguage.MoveNext())
					{
						SetLabelForLanguage((LanguageID)Enum.Parse(typeof(LanguageID), nitLanguage.Current.Name), nitLanguage.Current.Value);
					}
				}
				else if (string.Equals(it.Current.Name, "parents", StringComparison.Ordinal))
				{
					//parent ids
					int length = Convert.ToInt32(it.Current.GetAttribute("length", string.Empty));
					XPathNodeIterator nitPids = it.Current.SelectChildren(XPathNodeType.Element);
					while (nitPids.MoveNext())
					{
						// Unlike the text loader, this adds only this record's side of each link
						// and creates no records in any manager.
						AddParent(nitPids.Current.Value);
					}
				}
				else if (string.Equals(it.Current.Name, "children", StringComparison.Ordinal))
				{
					//child ids
					int length = Convert.ToInt32(it.Current.GetAttribute("length", string.Empty));
					XPathNodeIterator nitPids = it.Current.SelectChildren(XPathNodeType.Element);
					while (nitPids.MoveNext())
					{
						AddChild(nitPids.Current.Value);
					}
				}
			}
		}

		/// <summary>
		/// Source is not written, so a record read back from this XML stays user-made.
		/// </summary>
		public void Save(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("tagRecord");
			xmlWriter.WriteAttributeString("id", _id);
			if (Parents.Count > 0)
			{
				xmlWriter.WriteStartElement("parents");
				xmlWriter.WriteAttributeString("length", Parents.Count.ToString());
				for (int i = 0; i < Parents.Count; i++)
				{
					xmlWriter.WriteElementString("parent", Parents[i].ToString());
				}

				xmlWriter.WriteEndElement();
			}

			if (Children.Count > 0)
			{
				xmlWriter.WriteStartElement("children");
				xmlWriter.WriteAttributeString("length", Children.Count.ToString());
				for (int i = 0; i < Children.Count; i++)
				{
					xmlWriter.WriteElementString("child", Children[i].ToString());
				}

				xmlWriter.WriteEndElement();
			}

			if (Labels.Count > 0)
			{
				xmlWriter.WriteStartElement("labels");
				xmlWriter.WriteAttributeString("length", Labels.Count.ToString());
				for (int i = 0; i < Labels.Count; i++)
				{
					// The language name becomes the element name, which Load parses back with
					// Enum.Parse.
					xmlWriter.WriteElementString(Labels[i].LangId.ToString(), Labels[i].Label);
				}

				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}
	}
}
