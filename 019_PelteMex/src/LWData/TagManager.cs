namespace PelteMex.LWData
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using Brevity;
	using PelteMex.Interfaces;

	/// <summary>
	/// Manager for tags, which are kind of like categories except on the back end.
	/// </summary>
	public class TagManager
	{
		/// <summary>
		/// The tags
		/// </summary>
		private Dictionary<string, TagRecord> tags;

		/// <summary>
		/// The _file name
		/// </summary>
		private string _fileName;

		/// <summary>
		/// The _root GUID
		/// </summary>
		private string _rootGuid;

		/// <summary>
		/// Gets the root.
		/// </summary>
		/// <value>The root.</value>
		public TagRecord Root
		{
			get
			{
				// Without a root id, records with no parent stay parentless, and path lookups
				// start from null.
				if (_rootGuid == null || _rootGuid.Length <= 0)
				{
					return null;
				}

				return GetTagRecord(_rootGuid);
			}
		}

		#region Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="TagManager"/> class.
		/// </summary>
		public TagManager()
		{
			tags = new Dictionary<string, TagRecord>();
		}

		/// <summary>
		/// Opens the specified root GUID.
		/// </summary>
		/// <param name="rootGuid">The root GUID.</param>
		/// <returns>Always <c>true</c>.</returns>
		public bool Open(string rootGuid)
		{
			_rootGuid = rootGuid;

			// Add the root tag if needed
			if (_rootGuid != null)
			{
				// Called once per manager: a second Open with the same root throws from
				// Dictionary.Add, because the key is already present.
				TagRecord root = new TagRecord(_rootGuid, null, null);
				root.SetLabelForLanguage(LWDataManager.CurrentLanguageID, "Root");
				root.TagSource = TagSourceEnum.Core;
				tags.Add(_rootGuid, root);

				// And, add the imported tag if needed
				TagRecord importedSym;
				// For every root except this one root id, a Core "Imported" tag is added at top
				// level with no parent.
				if (rootGuid.ToString().ToLower() != "1c0b77a6-4a57-480c-8d55-0ffcfe4096eb" && !tags.TryGetValue("Imported", out importedSym))
				{
					// Build the tag			
					TagRecord imported = new TagRecord("Imported", null, null);
					imported.SetLabelForLanguage(LWDataManager.CurrentLanguageID, "Imported");
					imported.TagSource = TagSourceEnum.Core;
					tags.Add("Imported", imported);
				}
			}

			return true;
		}

		/// <summary>
		/// Opens the specified fname.
		/// </summary>
		/// <param name="fname">The fname.</param>
		/// <param name="rootGuid">The root GUID.</param>
		/// <returns><c>true</c> if the file was read, <c>false</c> otherwise.</returns>
		public bool Open(string fname, string rootGuid)
		{
			// Remember the filename
			_fileName = fname;
			FileStream file = null;
			BinaryReader reader = null;

			// Call base
			Open(rootGuid);

			// Open specified file as binary
			// Open the file begind created if it doesn't exist
			try
			{
				// A missing file is created empty, so a first run counts as a successful open with
				// no tags.
				if (!File.Exists(fname))
				{
					file = new FileStream(fname, FileMode.CreateNew, FileAccess.ReadWrite);
				}
				else
				{
					file = new FileStream(fname, FileMode.Open, FileAccess.Read);
				}

				// Read from the stream
				reader = new BinaryReader(file, Encoding.Unicode);

				// Create a tokenizer for the string
				Tokenizer tokenizer = new Tokenizer(reader);

				// Suck up the tags until there are no more
				while (LoadOneTag(tokenizer))
				{
				}

				// Close the file
				reader.Close();
				file.Close();
				tokenizer = null;
				//if there is now a root tag, add an Imported Symbols tag to it
				if (rootGuid != null && rootGuid.ToString().ToLower() == "1c0b77a6-4a57-480c-8d55-0ffcfe4096eb")
				{
					TagRecord importedSym;
					if (!tags.TryGetValue("2372d66c-b357-478f-92ae-08bcdfc5da45", out importedSym))
					{
						TagRecord imported = new TagRecord("2372d66c-b357-478f-92ae-08bcdfc5da45", null, null);
						imported.SetLabelForLanguage(LWDataManager.CurrentLanguageID, "Imported Symbols");
						imported.TagSource = TagSourceEnum.Core;
						tags.Add("2372d66c-b357-478f-92ae-08bcdfc5da45", imported);
					}
					else
					{
						// if the label is 2372d66c-b357-478f-92ae-08bcdfc5da45, change it to "Imported Symbols"
						string label = importedSym.LabelForLanguage(LWDataManager.CurrentLanguageID);
						// A saved record that only echoes its id as the label, through the
						// fallback, is given the display label and also becomes Core.
						if (string.IsNullOrEmpty(label) || label.ToLower() == "2372d66c-b357-478f-92ae-08bcdfc5da45")
						{
							importedSym.SetLabelForLanguage(LWDataManager.CurrentLanguageID, "Imported Symbols");
							importedSym.TagSource = TagSourceEnum.Core;
						}
					}
				}
				return true;
			}
			catch (IOException)
			{
				if (reader != null)
				{
					reader.Close();
				}

				if (file != null)
				{
					file.Close();
				}

				return false;
			}
		}

		/// <summary>
		/// Loads the one tag.
		/// </summary>
		/// <param name="tokenizer">The tokenizer.</param>
		/// <returns><c>true</c> if a tag was read, <c>false</c> at the end of the file.</returns>
		/// <exception cref="UserSettingException"></exception>
		private bool LoadOneTag(Tokenizer tokenizer)
		{
			TokenType token;

			// Read the next guy
			if ((token = tokenizer.GetToken()) != TokenType.String)
			{
				if (token == TokenType.EOF)
				{
					return false;
				}
				else
				{
					FileInfo fileInfo = new FileInfo(_fileName);
					throw new UserSettingException(tokenizer.LineNumber, "Bad tag data in tag file :" + fileInfo.Name);
				}
			}

			// Got a guid - look it up in the table
			string id = tokenizer.Token;
			// A record may already exist, either made earlier as someone's parent or added by
			// Open, in which case the file's data is merged into it.
			if (!tags.TryGetValue(id, out TagRecord rec))
			{
				// Make a new one and pass it along
				rec = new TagRecord(id, null, null);

				// Add it to the tag list
				tags.Add(id, rec);
			}

			// Read it in
			if (!rec.Load(tokenizer, this))
			{
				FileInfo fileInfo = new FileInfo(_fileName);
				throw new UserSettingException(tokenizer.LineNumber, "Bad tag data in file : " + fileInfo.Name);
			}

			// Make sure this guy's parent is correct
			if (rec.Parents == null || rec.Parents.Count <= 0)
			{
				// Empty parents - make root the parent if it's available
				TagRecord rootRecord = Root;
				if (rootRecord != null && rec != rootRecord)
				{
					// Make this guy a child of root
					rootRecord.AddChild(rec.Id);

					// Make root a parent
					rec.AddParent(_rootGuid);
				}
			}

			return true;
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		public bool Close()
		{
			try
			{
				// Write all of the tags out
				if (_fileName != null && tags != null)
				{
					// Open a writable stream
					FileStream file = new FileStream(_fileName, FileMode.Create, FileAccess.ReadWrite);

					// Open a unicode encoding
					BinaryWriter writer = new BinaryWriter(file, Encoding.Unicode);

					// Create a tokenizer for the string
					Tokenizer tokenizer = new Tokenizer(writer);

					// We are working with unicode - write out a special unicode thingy
					tokenizer.WriteUnicodeID();

					// Cycle through all of our tags
					foreach (KeyValuePair<string, TagRecord> kvp in tags)
					{
						kvp.Value.Save(tokenizer);
					}

					// Close down
					writer.Close();
					file.Close();
					writer = null;
					file = null;
				}

				// Dropped on success only; after an IOException the table is kept.
				tags = null;
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		#endregion

		#region Tags

		/// <summary>
		/// Add a tag association without checking to see if it already exists.
		/// </summary>
		/// <param name="tagID">The tag id.</param>
		/// <param name="ttype">The type.</param>
		/// <param name="tobj">The tobj.</param>
		/// <returns>Always <c>true</c>.</returns>
		public bool AddQuickly(string tagID, TagRefType ttype, object tobj)
		{
			// Creates the tag if needed, and can add duplicate references; use Add to avoid them.
			if (!tags.TryGetValue(tagID, out TagRecord rec))
			{
				// Make a new one and pass it along
				rec = new TagRecord(tagID, null, null);

				// Add it to the tag list
				tags.Add(tagID, rec);
			}

			// Put the new reference into the object
			TagReference tr = new TagReference(ttype, tobj);
			rec.References.Add(tr);

			// Done
			return true;
		}

		/// <summary>
		/// Adds a tag to the global list.
		/// </summary>
		/// <param name="tagID">ID for tag</param>
		/// <param name="ttype">Type of tag</param>
		/// <param name="tobj">Object tagged</param>
		/// <returns>True on success</returns>
		public bool Add(string tagID, TagRefType ttype, object tobj)
		{
			if (!tags.TryGetValue(tagID, out TagRecord rec))
			{
				// Make a new one and pass it along
				rec = new TagRecord(tagID, null, null);

				// Add it to the tag list
				tags.Add(tagID, rec);
			}

			// Got the record, see if this combo is already used
			foreach (TagReference tr in rec.References)
			{
				if (tr.TagType == ttype && tr.TagObject == tobj)
				{
					return true;
				}
			}

			// Put the new reference into the object
			TagReference newTr = new TagReference(ttype, tobj);
			rec.References.Add(newTr);

			// Done
			return true;
		}

		/// <summary>
		/// Removes a tag (with no knowledge of type) from an object.
		/// </summary>
		/// <param name="tag">ID for tagged object</param>
		/// <param name="ttype">Type of tag</param>
		/// <param name="tobj">Object that might be tagged</param>
		/// <returns>True on success</returns>
		public bool Remove(string tag, TagRefType ttype, object tobj)
		{
			// Removes only the first matching reference, and returns false when the tag or the
			// pair is missing.
			if (!tags.TryGetValue(tag, out TagRecord rec))
			{
				return false;
			}

			for (int c = 0; c < rec.References.Count; c++)
			{
				TagReference tr = rec.References[c];
				if (tr.TagType == ttype && tr.TagObject == tobj)
				{
					rec.References.RemoveAt(c);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Check to see if there's a tag matching the type, object passed
		/// </summary>
		/// <param name="tag">Tag id</param>
		/// <param name="ttype">Type</param>
		/// <param name="tobj">Tag object</param>
		/// <returns>True on success</returns>
		public bool HasTag(string tag, TagRefType ttype, object tobj)
		{
			if (!tags.TryGetValue(tag, out TagRecord rec) || rec.References == null || rec.References.Count == 0)
			{
				return false;
			}

			// Pass it along
			return rec.HasTag(ttype, tobj);
		}

		/// <summary>
		/// Gets an array of tagged objects of the specified type.
		/// </summary>
		/// <param name="tag">Tag name</param>
		/// <param name="ttype">Type of tag</param>
		/// <param name="tagged">Array of matching objects</param>
		/// <returns>True on success</returns>
		public bool GetTaggedOfType(string tag, TagRefType ttype, out object[] tagged)
		{
			tagged = null;
			if (!tags.TryGetValue(tag, out TagRecord rec) || rec.References == null || rec.References.Count == 0)
			{
				return false;
			}

			// Pass it along
			return rec.GetTaggedOfType(ttype, ref tagged);
		}

		/// <summary>
		/// Gets an array of tagged objects of the specified type.
		/// </summary>
		/// <param name="tag">Tag name</param>
		/// <param name="tagged">Array of matching objects</param>
		/// <returns>True on success</returns>
		public bool GetTagged(string tag, out TagReference[] tagged)
		{
			tagged = null;
			// GetTagged only sees records with at least one reference; an empty tag gives false
			// and a null array.
			if (!tags.TryGetValue(tag, out TagRecord rec) || rec.References == null || rec.References.Count == 0)
			{
				return false;
			}

			// Pass it along
			return rec.GetTagged(ref tagged);
		}

		/// <summary>
		/// Gets an array of the current tags known.
		/// </summary>
		/// <param name="outTags">The out tags.</param>
		/// <returns>True on success</returns>
		public bool GetTags(out string[] outTags)
		{
			// Returns the keys in dictionary order, unlike the List overload, which sorts them and
			// drops empty keys.
			outTags = null;

			// Check for empty list
			int count = tags.Count;
			if (count == 0)
			{
				return false;
			}

			// Fill in the array
			outTags = new string[count];
			int c = 0;
			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				outTags[c++] = kvp.Key;
			}

			return true;
		}

		/// <summary>
		/// Gets the tags of type.
		/// </summary>
		/// <param name="tagType">Type of the tag.</param>
		/// <param name="collection">The collection.</param>
		/// <returns>bool.</returns>
		public bool GetTagsOfType(TagRefType tagType, out List<string> collection)
		{
			// Always returns true; an empty list means no tag has a reference of that type.
			collection = new List<string>();

			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				if (kvp.Key != null && kvp.Key.Length > 0)
				{
					List<TagReference> references = kvp.Value.References;
					bool foundType = false;
					foreach (TagReference reference in references)
					{
						if (reference.TagType == tagType)
						{
							foundType = true;
							break;
						}
					}

					if (foundType)
					{
						collection.Add(kvp.Key);
					}
				}
			}

			return true;
		}

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <param name="outTags">The out tags.</param>
        /// <returns><c>true</c> if there are any tags, <c>false</c> otherwise.</returns>
        public bool GetTags(out List<string> outTags)
		{
			outTags = null;

			// Check for empty list
			int count = tags.Count;
			if (count == 0)
			{
				return false;
			}

			// Fill in the array
			outTags = new List<string>(count);
			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				if (kvp.Key != null && kvp.Key.Length > 0)
				{
					outTags.Add(kvp.Key);
				}
			}

			// Sorted with the default culture-sensitive string comparer.
			outTags.Sort();
			return true;
		}

		#endregion

		/// <summary>
		/// Adds the tag record.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>TagRecord.</returns>
		public TagRecord AddTagRecord(string id)
		{
			return AddTagRecord(id, out bool _);
		}

		/// <summary>
		/// Adds the tag record.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="added">if set to <c>true</c> [added].</param>
		/// <returns>TagRecord.</returns>
		public TagRecord AddTagRecord(string id, out bool added)
		{
			if (!tags.TryGetValue(id, out TagRecord rec))
			{
				// Make a new one and pass it along
				rec = new TagRecord(id, null, null);

				// Add it to the tag list
				tags.Add(id, rec);
				added = true;
			}
			else
			{
				added = false;
			}

			return rec;
		}

		/// <summary>
		/// Adds the tag record.
		/// </summary>
		/// <param name="newTagRecord">The newTagRecord.</param>
		/// <returns>TagRecord.</returns>
		public TagRecord AddTagRecord(TagRecord newTagRecord)
		{
			// If the id is already taken, the existing record is returned and the one passed in is
			// dropped without merging.
			if (!tags.TryGetValue(newTagRecord.Id, out TagRecord rec))
			{
				tags.Add(newTagRecord.Id, newTagRecord);
				return newTagRecord;
			}

			return rec;
		}

        /// <summary>
        /// Adds the new tag record.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="parentRecord">The parent record.</param>
        /// <returns></returns>
        public TagRecord AddNewTagRecord(string label, TagRecord parentRecord)
		{
			// Make a unique GUID
			string guid = Guid.NewGuid().ToString();

			// Create a new tag record
			TagRecord rec = new TagRecord(guid, null, null);
			rec.SetLabelForLanguage(LWDataManager.CurrentLanguageID, label);

			// Insert it into the mix
			if (parentRecord == null)
			{
                // At root level a label is a duplicate only when it clashes with another
                // parentless tag. Tags nested deeper may share the label.
                foreach (TagRecord rootRecord in tags.Values)
				{
					if (label.Equals(rootRecord.LabelForLanguage(LWDataManager.CurrentLanguageID), StringComparison.OrdinalIgnoreCase))
					{
                        if (rootRecord.Parents == null || rootRecord.Parents.Count <= 0)
                        {
                            // A duplicate label returns null and adds nothing; callers such as
                            // TagFromPath then receive null.
                            return null;
                        }
                    }
				}
			}
			else
			{
                if (GetTagRecordInParentByLabel(parentRecord, rec.LabelForLanguage(LWDataManager.CurrentLanguageID)) != null)
                {
                    return null;
                }
            }

			// Without a parent the new record stays parentless; it is not attached under Root.
			if (parentRecord != null)
			{
				parentRecord.AddChild(rec.Id);
				rec.AddParent(parentRecord.Id);
			}

			// Insert into our tags listing
			tags.Add(rec.Id, rec);

			// Hand it back
			return rec;
		}

		/// <summary>
		/// Gets the tag record in parent by label.
		/// </summary>
		/// <param name="parentRecord">The parent record.</param>
		/// <param name="label">The label.</param>
		/// <returns></returns>
		/// <exception cref="System.Exception">Must pass a parent record for our search.</exception>
		public TagRecord GetTagRecordInParentByLabel(TagRecord parentRecord, string label)
		{
			if (parentRecord == null)
			{
				throw new Exception("Must pass a parent record for our search.");
			}

			// Matches on the current-language label, ignoring case, and returns the first match in
			// Children order.
			foreach (string childID in parentRecord.Children)
			{
				TagRecord existing = GetTagRecord(childID);
				if (existing != null)
				{
					if (label.Equals(existing.LabelForLanguage(LWDataManager.CurrentLanguageID), StringComparison.OrdinalIgnoreCase))
					{
						// Found it
						return existing;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Removes the tag record.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void RemoveTagRecord(string id)
		{
			if (!tags.TryGetValue(id, out TagRecord recToRemove))
			{
				return;
			}

			// Links are cut on both sides before removal, but children are not deleted; a child
			// whose only parent was this one becomes parentless.
			foreach (string parentId in recToRemove.Parents)
			{
				if (tags.TryGetValue(parentId, out TagRecord parentRecord))
				{
                    parentRecord.RemoveChild(id);
                }
			}

			foreach (string childId in recToRemove.Children)
			{
				if (tags.TryGetValue(childId, out TagRecord childRecord))
				{
                    childRecord.RemoveParent(id);
				}
			}

			tags.Remove(id);
		}

		/// <summary>
		/// Determines whether a tag record with the specified id exists.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns><c>true</c> if the tag record exists, <c>false</c> otherwise.</returns>
		public bool HasTagRecord(string id)
		{
			return tags.ContainsKey(id);
		}

		/// <summary>
		/// Gets the tag record.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>TagRecord.</returns>
		public TagRecord GetTagRecord(string id)
		{
			// Dictionary lookups throw on a null key, so null is handled here first.
			if (id == null)
            {
				return null;
            }
			if (!tags.TryGetValue(id, out TagRecord rec))
			{
				return null;
			}

			// Found it.
			return rec;
		}

		/// <summary>
		/// Labels for identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>System.String.</returns>
		public string LabelForId(string id)
		{
			TagRecord rec = GetTagRecord(id);
            if (rec is null)
            {
                return null;
            }

            return rec.LabelForLanguage(LWDataManager.CurrentLanguageID);
		}

		#region Searching

        /// <summary>
        /// Gets the matching named tag record list.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <returns>List&lt;TagRecord&gt;.</returns>
        public List<TagRecord> GetMatchingNamedTagRecordList(string searchTerm)
		{
			List<TagRecord> resultList = new List<TagRecord>();
			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				string label = kvp.Value.LabelForLanguage(LWDataManager.CurrentLanguageID);
                // LabelForLanguage always returns a label or the id, so this null branch is only a
                // guard.
                label = label is null ? kvp.Value.Id.ToLower() : label.ToLower();
				// The label is lowercased but the search term is not, so a term with capitals
				// never matches. A null term returns every record.
				if (searchTerm == null || label.Equals(searchTerm))
				{
					resultList.Add(kvp.Value);
				}
			}

			return resultList;
		}

		/// <summary>
		/// Gets the matching tag record list.
		/// </summary>
		/// <param name="IsSearchMatch">The is search match.</param>
		/// <param name="searchEntry">The search entry.</param>
		/// <returns>List&lt;TagRecord&gt;.</returns>
		public List<TagRecord> GetMatchingTagRecordList(IsSearchMatchDelegate IsSearchMatch, SearchEntry searchEntry)
		{
			List<TagRecord> resultList = new List<TagRecord>();
			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				string label = kvp.Value.LabelForLanguage(LWDataManager.CurrentLanguageID);
				label = label is null ? kvp.Value.Id.ToLower() : label.ToLower();

                if (IsSearchMatch(label, searchEntry))
				{
					resultList.Add(kvp.Value);
				}
			}

			return resultList;
		}

        /// <summary>
        /// Gets the ids of the tags starting with the stem.
        /// </summary>
        /// <param name="stem">The stem.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="matches">The matches.</param>
        /// <returns><c>true</c> if a stem was given, <c>false</c> otherwise.</returns>
        public bool TagsFromStem(string stem, int max, out List<string> matches)
		{
			// Scan them all to find matches
			if (stem == null || stem.Length == 0)
			{
				matches = null;
				return false;
			}

			matches = new List<string>();
			foreach (KeyValuePair<string, TagRecord> kvp in tags)
			{
				// Matches on the id, not the label, using culture-sensitive StartsWith. A max of 0
				// or less means no limit.
				if (kvp.Key.StartsWith(stem))
				{
					matches.Add(kvp.Value.Id);
					if (max > 0 && matches.Count >= max)
					{
						return true;
					}
				}
			}

			return true;
		}

		#endregion

		#region Naming

        /// <summary>
        /// Gets the unique name of the child tag record.
        /// </summary>
        /// <param name="parentRecord">The parent record.</param>
        /// <param name="currentName">Name of the current.</param>
        /// <returns>System.String.</returns>
        public string GetUniqueChildTagRecordLabel(TagRecord parentRecord, string currentName)
		{
			List<TagRecord> records = new List<TagRecord>();
			if (parentRecord == null)
			{
				// Root level - got to go root all over the place
                foreach (TagRecord tr in tags.Values)
				{
					if (tr.Parents == null || tr.Parents.Count == 0)
					{
						records.Add(tr);
					}
				}
			}
			else
			{
				foreach (string idChild in parentRecord.Children)
				{
					TagRecord tr = GetTagRecord(idChild);
					if (tr != null)
					{
						records.Add(tr);
					}
				}
			}

			// Keep cycling
			bool match = true;
			// Repeats the whole pass, because a new candidate can clash with a record already
			// checked. For example, with siblings "A" and "A 2" the loop has to run again. It ends
			// only when one full pass finds no clash.
			while (match == true)
			{
				match = false;
				foreach (TagRecord tr in records)
				{
					// Keep going while there's a match
					while (currentName.Equals(tr.LabelForLanguage(LWDataManager.CurrentLanguageID), StringComparison.OrdinalIgnoreCase))
					{
						match = true;
						currentName = Utilities.GetUniqueNameCandidate(currentName);
					}
				}
			}

			return currentName;
		}

        /// <summary>
        /// Gets the unique name of the tag record label.
        /// </summary>
        /// <param name="tagRecord">The tag record.</param>
        /// <param name="currentLabel">The current label.</param>
        /// <returns>System.String.</returns>
        public string GetUniqueTagRecordLabel(TagRecord tagRecord, string currentLabel)
		{
			// Parentless records come back unchanged; no check is made against other top-level
			// labels.
			if (tagRecord.Parents == null || tagRecord.Parents.Count <= 0)
			{
				return currentLabel;
			}

            bool match = true;
			// Repeats until every parent accepts the same label, since a name made unique for one
			// parent may clash under another.
			while (match == true)
			{
				match = false;
				foreach (string parentID in tagRecord.Parents)
				{
					TagRecord parentRecord = GetTagRecord(parentID);
					if (parentRecord != null)
					{
						// The record's own label among its siblings counts as a clash too, so
						// keeping the current name can still change it.
						string uniqueName = GetUniqueChildTagRecordLabel(parentRecord, currentLabel);
						if (!currentLabel.Equals(uniqueName, StringComparison.OrdinalIgnoreCase))
						{
							currentLabel = uniqueName;
							match = true;
						}
					}
				}
			}

			return currentLabel;
		}

		#endregion

		#region Paths

		/// <summary>
		/// Tags from path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="createIfMissing">if set to <c>true</c> [create if missing].</param>
		/// <returns>TagRecord.</returns>
		public TagRecord TagFromPath(string path, bool createIfMissing)
		{
			if (path == null)
			{
				return null;
			}

			// Segments are split on backslashes and empty ones are dropped, so "\\A\\\\B\\" walks
			// A and then B.
			string[] splitPath = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			if (splitPath.Length == 0)
			{
				return null;
			}

			// The walk starts at Root. With no root set, GetTagRecordInParentByLabel throws on the
			// null parent.
			TagRecord parentRecord = Root;
			TagRecord terminalRecord = parentRecord;
			for (int i = 0; i < splitPath.Length; ++i)
			{
				terminalRecord = GetTagRecordInParentByLabel(parentRecord, splitPath[i]);
				if (terminalRecord == null)
				{
					if (createIfMissing == true)
					{
						// Can return null on a root-level label clash. The next step then throws
						// on the null parent, or null is returned if it was the last segment.
						terminalRecord = AddNewTagRecord(splitPath[i], parentRecord);
					}
					else
					{
						return null;
					}
				}

				// Move up the hierarchy
				parentRecord = terminalRecord;
			}

			return parentRecord;
		}

        /// <summary>
        /// Paths from tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>System.String.</returns>
        public string PathFromTag(TagRecord tag)
		{
			if (tag == null)
			{
				return null;
			}

			return PathFromBottomTagToTopTag(tag, GetTagRecord(_rootGuid), true);
        }

        /// <summary>
        /// Paths from bottom tag to top tag.
        /// </summary>
        /// <param name="bottomTag">The bottom tag.</param>
        /// <param name="topTag">The top tag.</param>
        /// <param name="includeTopTag">if set to <c>true</c> [include top tag].</param>
        /// <returns>System.String.</returns>
        internal string PathFromBottomTagToTopTag(TagRecord bottomTag, TagRecord topTag, bool includeTopTag)
		{
			if (bottomTag == null)
			{
				return null;
			}

			StringBuilder pathBuilder = new StringBuilder(1024);
			List<string> labels = new List<string>();
			LanguageID languageId = LWDataManager.CurrentLanguageID;
			bool hitTop = false;
			// Follows only the first parent, so a tag with several parents gets exactly one path.
			// topTag must not be null.
			while (bottomTag != null && bottomTag.Id != topTag.Id)
			{
				labels.Add(bottomTag.LabelForLanguage(languageId));
				if (bottomTag.Parents == null || bottomTag.Parents.Count <= 0)
				{
					break;
				}

				bottomTag = GetTagRecord(bottomTag.Parents[0]);
                if (bottomTag is null)
				{
					// A broken parent link, meaning an id with no record, gives an empty string.
					return string.Empty; //not valid path, so return an empty string
				}
				else if (bottomTag.Id.Equals(topTag.Id))
				{
					hitTop = true;
				}
			}

			// A bottom tag equal to topTag never enters the loop and also gives an empty string.
			// For example, PathFromTag(Root) is empty.
			if (!hitTop)
			{
				return string.Empty; //not valid path, so return an empty string
			}

			// labels holds bottom to top, so the loop walks it backwards. When includeTopTag is
			// false, the last label is skipped. That label belongs to the tag just under the top,
			// because the top's own label is never collected. Every segment, including the last,
			// is followed by a backslash. Example: C under B under A under root gives "A\\B\\C\\".
			for (int i = labels.Count - 1; i >= (includeTopTag == false ? 1 : 0); --i)
			{
				pathBuilder.Append(labels[i]);
				pathBuilder.Append('\\');
			}

			return pathBuilder.ToString();
		}

		#endregion

		/// <summary>
		/// Searches the tags.
		/// </summary>
		/// <param name="resultList">The result list.</param>
		/// <param name="searchEntry">The search entry.</param>
		/// <param name="IsSearchMatch">The is search match.</param>
		/// <param name="ScoreText">The score text.</param>
		/// <param name="CompareResults">The compare results.</param>
		/// <param name="resultType">Type of the result.</param>
		public void SearchTags(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults, SearchResultType resultType)
		{
			List<TagRecord> recs = GetMatchingTagRecordList(IsSearchMatch, searchEntry);
			if (recs != null && recs.Count > 0)
			{
				foreach (TagRecord tagRecord in recs)
				{
					SearchResult newSr = new SearchResult(tagRecord, resultType);
					newSr.ResultOrigin = ResultOriginEnum.SpeculativeTagMatch;
					newSr.BestString = tagRecord.LabelForLanguage(LWDataManager.CurrentLanguageID);
					newSr.ID = tagRecord.Id;

					// If we didn't get a label, something odd is going on, but rather than error out, we'll use the guid.
					if (newSr.BestString == null)
					{
						newSr.BestString = tagRecord.Id;
					}

					newSr.MatchScore = ScoreText(newSr.BestString.ToLower(), newSr.BestString, searchEntry.SearchTerm, searchEntry.LiteralSearchTerm);
					SearchHelper.AddResult(resultList, newSr, false, CompareResults);
				}
			}
		}

		/// <summary>
		/// Gets the directories.
		/// </summary>
		/// <param name="resultList">The result list.</param>
		/// <param name="directory">The directory.</param>
		/// <param name="CompareResults">The compare results.</param>
		/// <param name="getReferences">if set to <c>true</c> [get references].</param>
		/// <param name="recurseReferences">if set to <c>true</c> [recurse references].</param>
		/// <param name="resultType">Type of the result.</param>
		public void GetDirectories(List<SearchResult> resultList, TagRecord directory, Comparison<SearchResult> CompareResults, bool getReferences, bool recurseReferences, SearchResultType resultType)
		{
            // A null directory means the root. With no root set there is nothing to list.
            if (directory == null)
            {
                directory = Root;
                if (directory == null)
                {
                    return;
                }
            }

            if (directory.HasChildren)
			{
				foreach (string childID in directory.Children)
				{
					TagRecord catRecord = GetTagRecord(childID);
					if (catRecord != null)
					{
						// Child tags are always listed as folders, whatever resultType is.
						SearchResult newSr = new SearchResult(catRecord, SearchResultType.Folder);
						newSr.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
						newSr.BestString = catRecord.LabelForLanguage(LWDataManager.CurrentLanguageID);
						if (newSr.BestString == null)
						{
							newSr.BestString = catRecord.Id;
						}

						newSr.ID = catRecord.Id;
						SearchHelper.AddResult(resultList, newSr, false, CompareResults);
					}
				}
			}

			// The tagged objects of this directory follow its subfolders, and with recurse those
			// of every tag below it too.
			if (getReferences == true)
			{
				// And, go grab all of the tagged guys of interest
				GetDirectoryReferences(resultList, directory, CompareResults, recurseReferences, resultType);
			}
		}

		/// <summary>
		/// Gets the directory references.
		/// </summary>
		/// <param name="resultList">The result list.</param>
		/// <param name="catRecord">The cat record.</param>
		/// <param name="CompareResults">The compare results.</param>
		/// <param name="recurse">if set to <c>true</c> [recurse].</param>
		/// <param name="resultType">Type of the result.</param>
		private void GetDirectoryReferences(List<SearchResult> resultList, TagRecord catRecord, Comparison<SearchResult> CompareResults, bool recurse, SearchResultType resultType)
		{
			if (catRecord.References != null)
			{
				foreach (TagReference tr in catRecord.References)
				{
					// If we find a match to the reference type of interest, add in the tagged object, otherwise check subdirs if allowed.
					if (tr.TagType == SearchHelper.TagTypeFromSearchType(resultType))
					{
						object taggedObject = tr.TagObject;
						SearchResult newSr = new SearchResult(taggedObject, resultType);
						newSr.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
						// Each tagged object is shown by its ToString text.
						newSr.BestString = taggedObject.ToString();
						SearchHelper.AddResult(resultList, newSr, true, CompareResults);
					}
				}
			}

			// If we don't recurse references, skip out right now.
			if (recurse == false)
			{
				return;
			}

			// Recursion has no visited set, so the child links must not form a cycle.
			foreach (string childID in catRecord.Children)
			{
				TagRecord catChildRecord = GetTagRecord(childID);
				if (catChildRecord != null)
				{
					GetDirectoryReferences(resultList, catChildRecord, CompareResults, recurse, resultType);
				}
			}
		}
	}
}
