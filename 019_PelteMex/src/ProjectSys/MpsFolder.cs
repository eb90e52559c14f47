using System;
using System.IO;
using System.Collections.Generic;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace ProjectSys
{
	/// <summary>
	/// Represents a generic content folder
	/// </summary>
	public class MpsFolder : DataFolder
	{
		//----------------------------------------------------------
		// Static access methods
		//----------------------------------------------------------

		/// <summary>
		/// Recursive method to step through a folder and return all MpsPages contained within and folders that contains it
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		public static IEnumerable<MpsPage> GetPages(DataFolder folder, bool recurseTree = true)
		{
			// Walks only direct children unless recurseTree is set; types 1010 and 1011 are
			// treated as folders and descended into, type 1030 as pages.
			foreach (var record in folder)
			{
				if (record.ObjectTypeID == 1011 ||
					record.ObjectTypeID == 1010)
				{
					// Folders are skipped entirely when recurseTree is false, so only pages
					// directly in this folder are yielded.
					if (recurseTree == true)
					{
						foreach (var page in GetPages(record as DataFolder, recurseTree))
							yield return page;
					}
				}
				else if (record.ObjectTypeID == 1030)
				{
					// A record with type 1030 that is not an MpsPage is skipped rather than
					// failing.
					var page = record as MpsPage;
					if (page != null)
						yield return page;
				}
			}
		}

		//--------------------------------------------------------
		// Data Members
		//--------------------------------------------------------
		private const byte _versionNoProperties = 1;
		/// <summary>
		/// Version 1 records carry no property list; ReadData only loads properties when the stored
		/// version is above 1.
		/// </summary>
		private const byte _currentVersion = 2;

		/// <summary>
		/// Set through OnAdd when a Macros system folder is inserted, and cleared by OnRemove.
		/// </summary>
		protected MpsSystemFolder _macroFolder = null;
		/// <summary>
		/// Set through OnAdd when a record of type 1033 is inserted, so inserting a store is what
		/// makes it visible here.
		/// </summary>
		protected MpsVariableStore _variableStore = null;
		/// <summary>
		/// Guid.Empty means no theme of its own, so GetThemeGuid falls back to the nearest parent
		/// that has one.
		/// </summary>
		protected Guid _themeGuid = Guid.Empty;
		protected ContentPropertyList _properties = null;

		//----------------------------------------------------------
		// Constructors/Destructor
		//----------------------------------------------------------
		public MpsFolder()
		{
			this.Init();
		}

		public MpsFolder(string name)
			: base(name)
		{
			this.Init();
		}

		private void Init()
		{
			//
			// Initialize properties
			//
			_properties = new ContentPropertyList();
		}

		//---------------------------------------------------------
		// Public methods
		//---------------------------------------------------------
		public virtual MpsPage GetRelativePage(string path)
		{
			return (GetRecordRelative(path) as MpsPage);
		}

		public virtual MpsProject GetRelativeProject(string path)
		{
			return (GetRecordRelative(path) as MpsProject);
		}

		public virtual MpsFolder GetRelativeFolder(string path)
		{
			return (GetRecordRelative(path) as MpsFolder);
		}

		public bool HasVariables
		{
			// False both when no store exists and when it is empty; reading this never creates a
			// store.
			get { return ((_variableStore != null) && (_variableStore.Count > 0)); }
		}

		public bool HasSetupVariables(bool recurse = true)
		{
			if ((_variableStore != null) && (_variableStore.Count > 0))
			{
				foreach (MpsVariable variable in _variableStore)
				{
					if (variable.HasFlag(MpsVarFlags.Setup) == true)
						return true;
				}
			}

			// Subfolders are searched only after this folder's own variables, and the first setup
			// variable found anywhere stops the walk.
			if (recurse == true)
			{
				foreach (DataRecord record in FolderCollection)
				{
					MpsFolder folder = (record as MpsFolder);
					if ((folder != null) && (folder.HasSetupVariables(recurse) == true))
						return true;
				}
			}

			return false;
		}

		public bool HasMacros
		{
			get { return ((_macroFolder != null) && (_macroFolder.Count > 0)); }
		}

		/// <summary>
		/// Derived types can move the thumbnail to another alternate stream slot; MpsGadget uses
		/// slot 1 because slot 0 holds its gadget data.
		/// </summary>
		protected virtual int THUMBNAIL_STREAM_INDEX { get { return 0; } }

		public bool HasThumbnail()
		{
			return (GetAltStream(THUMBNAIL_STREAM_INDEX) != null);
		}

		public IImage LoadThumbnail()
		{
			var altStream = GetAltStream(THUMBNAIL_STREAM_INDEX);
			if (altStream != null)
			{
				var image = altStream.LoadImage();
				if (image != null)
					return image;
			}

			// Reached both when there is no stream and when the stream holds no loadable image.
			return LoadFallbackThumbnail();
		}

		public virtual IImage LoadFallbackThumbnail()
		{
			return null;
		}

		public byte[] LoadThumbnailRaw()
		{
			var altStream = GetAltStream(THUMBNAIL_STREAM_INDEX);
			if (altStream != null)
			{
				// We're taking advantage of the fact that we know the reader delegate will execute synchronously
				byte[] rawBytes = null;
				altStream.Load(
					(BinaryReader reader, object tag) => {
						// Reads the whole stream; the local is only filled because the delegate
						// runs before Load returns.
						rawBytes = reader.ReadBytes((int)reader.BaseStream.Length);
						return true;
					}, null
				);

				// If the delegate never ran or the stream could not be read, the fallback is used
				// instead.
				if (rawBytes != null)
					return rawBytes;
			}

			return LoadFallbackThumbnailRaw();
		}

		public virtual byte[] LoadFallbackThumbnailRaw()
		{
			return null;
		}

		public bool SaveThumbnail(byte[] image)
		{
			// A null image saves nothing and reports failure; an empty array is still written.
			if (image == null)
				return false;

			return SaveSpecificAltStream(THUMBNAIL_STREAM_INDEX,
				(BinaryWriter writer, object tag) =>
				{
					writer.Write(image);
					return true;
				}, null, RecordCompressionEnum.None);
		}

		public bool ClearThumbnail()
		{
			return RemoveAltStream(THUMBNAIL_STREAM_INDEX);
		}

		public readonly Guid DEFAULT_THEME_GUID = Guid.Empty;

		public MpsVariableStore VariableStore
		{
			get
			{
				// The first read creates and attaches a store, so even a getter call changes the
				// folder's contents.
				if (_variableStore == null)
				{
					// NOTE that _variableStore is set from within Insert() in derived class logic

					// Make new item
					_variableStore = new MpsVariableStore();

					// Add the new variable _variableStore (this sets _variableStore if successful)
					_variableStore.AddTo(this);
				}

				return _variableStore;
			}
		}

		public MpsSystemFolder MacroStore
		{
			get
			{
				// The first read inserts an empty Macros folder, so HasMacros stays false until a
				// macro is added.
				if (_macroFolder == null)
				{
					_macroFolder = new MpsSystemFolder(SysFolderType.Macros, "Macros");
					Insert(_macroFolder, null);
				}

				return _macroFolder;
			}
		}

		public string GetRefPath()
		{
			// Example: a folder with RecordID 42 gives the path \R42.
			return "\\R" + this.RecordID.ToString();
		}

		public Guid GetThemeGuid()
		{
			if (_themeGuid != DEFAULT_THEME_GUID)
				return _themeGuid;

			// Walks only FirstParent links, stopping at the first ancestor with a non-empty theme.
			for (DataFolder folder = this.FirstParent; folder != null; folder = folder.FirstParent)
			{
				MpsFolder mpsFolder = folder as MpsFolder;
				if (mpsFolder != null && mpsFolder._themeGuid != DEFAULT_THEME_GUID)
					return mpsFolder._themeGuid;
			}

			return DEFAULT_THEME_GUID;
		}

		public ContentPropertyList Properties
		{
			get { return _properties; }
			set { _properties = value; }
		}

		// Add macro to this folder
		public void AddMacro(MpsMacro macro)
		{
			if (macro == null)
				return;

			// Get the macro folder
			var folder = MacroStore;
			if (folder != null)
				folder.Add(macro);
		}

		// Get the macro by name. This function searches up the tree.
		public MpsMacro GetMacro(string name)
		{
			// The nearest folder wins, so a macro in this folder hides one of the same name higher
			// up.
			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder fld = folder as MpsFolder;
				if (fld == null)
				{ // only MpsFolders (and thus subcalsses) can have Macro folders
					continue;
				}
				// Reads the field rather than MacroStore so a lookup never creates macro folders
				// along the way.
				if (fld._macroFolder == null)
				{
					continue;
				}
				DataRecord record = fld._macroFolder.GetRecord(name);
				if (record != null)
					return record as MpsMacro;
			}

			return null;
		}

		// Get all the macros in this list, taversing the tree if so desired
		public List<MpsMacro> GetMacros(bool traverseTree, bool ignoreDuplicates)
		{
			List<MpsMacro> list = new List<MpsMacro>();

			// Stop this variable when we're past the tree, or the branch in context mode
			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder fld = folder as MpsFolder;
				if (fld == null)
				{ // only MpsFolders (and thus subcalsses) can have Macro folders
					continue;
				}
				if (fld._macroFolder == null)
				{
					continue;
				}
				foreach (DataRecord record in fld._macroFolder)
				{
					if (record is MpsMacro)
					{
						// Duplicates are checked by exact, case-sensitive name and only while
						// walking the tree; nearer folders are added first, so they win.
						if (ignoreDuplicates && traverseTree)
						{
							MpsMacro existing = list.Find(
								delegate(MpsMacro macro)
								{
									if (String.Equals(macro.Name, record.Name))
										return true;

									return false;
								}
							);

							if (existing != null)
								continue;
						}

						list.Add((MpsMacro)record);
					}
				}

				// Without traversal only this folder is read, even when it has no macro folder.
				if (traverseTree == false)
				{ // Walk only 1st pass (this entry)
					break;
				}
			}

			return list;
		}

		// Add enum to this project
		public bool AddEnum(AseEnum enumItem)
		{
			// Null or unnamed enums are rejected; an existing enum with the same name is replaced.
			if (enumItem == null || string.IsNullOrEmpty(enumItem.Name))
				return false;

			// Get (and possibly create) the variable store
			VariableStore.Enums[enumItem.Name] = enumItem;

			return true;
		}

		// Get the enum by name. This function searches up the tree.
		public AseEnum GetEnum(string name)
		{
			return GetEnum(name, true);
		}

		public AseEnum GetEnum(string name, bool traverseTree)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder fld = folder as MpsFolder;

				if (fld != null && fld._variableStore != null && fld._variableStore.Enums != null)
				{
					AseEnum enumItem;
					if (fld._variableStore.Enums.TryGetValue(name, out enumItem))
						return enumItem;
				}

				// Without traversal only this folder is checked.
				if (traverseTree == false)
				{ // Walk only 1st pass (this entry)
					break;
				}
			}

			return null;
		}

		// Get all the enum in this list, taversing the tree if so desired
		public List<AseEnum> GetEnums(bool traverseTree, bool ignoreDuplicates, bool sort)
		{
			// The capacity only counts this folder's enums; the list still grows as ancestors are
			// added.
			List<AseEnum> enums = new List<AseEnum>(_variableStore != null && _variableStore.Enums != null ? _variableStore.Enums.Count : 0);

			// Stop this variable when we're past the tree, or the branch in context mode
			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder fld = folder as MpsFolder;

				if (fld != null && fld._variableStore != null && fld._variableStore.Enums != null)
				{
					foreach (var kv in fld._variableStore.Enums)
					{
						if (ignoreDuplicates && traverseTree)
						{
							AseEnum existing = enums.Find(
								(AseEnum enumItem) =>
								{
									return String.Equals(enumItem.Name, kv.Key) ? true : false;
								}
							);

							if (existing != null)
								continue;
						}

						enums.Add(kv.Value);
					}
				}

				if (traverseTree == false)
				{ // Walk only 1st pass (this entry)
					break;
				}
			}

			if (sort == true)
			{
				// Sorts by culture-aware name comparison; a null enum name would throw here.
				enums.Sort((AseEnum a, AseEnum b) => { return a.Name.CompareTo(b.Name); });
			}

			return enums;
		}

		//---------------------------------------------------------
		public AseVarRef GetSharedVariable(string withVarName, out IAseVariableStore varStore)
		{
			// Returns the variable from the nearest folder that defines it, together with the
			// store that owns it.
			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder f = folder as MpsFolder;
				if (f != null && f._variableStore != null)
				{
					var variable = f._variableStore.GetVariable(withVarName);
					if (variable != null)
					{
						varStore = f._variableStore;
						return variable;
					}
				}
			}
			varStore = null;
			return null;
		}

		public IEnumerable<AseVarRef> GetSharedVariablesEnumerator()
		{
			Dictionary<string, AseVarRef> list = new Dictionary<string, AseVarRef>();

			// Stop this variable when we're past the tree, or the branch in context mode
			for (DataFolder folder = this; folder != null; folder = folder.FirstParent)
			{
				MpsFolder f = folder as MpsFolder;
				if (f != null && f._variableStore != null)
				{
					foreach (MpsVariable variable in f._variableStore)
					{
						// Names are keyed in lower case, so a nearer variable hides any ancestor
						// variable that differs only in case.
						if (list.ContainsKey(variable.Name.ToLower()) == false)
						{// If we don't already have this variable, add it to the list
							list[variable.Name.ToLower()] = new AseVarRef(f._variableStore, variable.Name, variable.CurrentValue);
						}
					}
				}
			}
			// The tree walk finishes before the first item is yielded, so results are a snapshot
			// taken on first enumeration.
			foreach (var variable in list)
				yield return variable.Value;
		}

		public void SavePersistentVariables()
		{
			if (_variableStore != null)
				_variableStore.SavePersistentVariables();
		}

		public void SaveAllPersistentVariables()
		{
			SavePersistentVariables();
			// Recurses through every child folder, depth first, after saving this folder's own
			// variables.
			foreach (var record in this)
			{
				var f = record as MpsFolder;
				if (f != null)
					f.SaveAllPersistentVariables();
			}
		}

		public void ResetVariables(bool resetSavedVars)
		{
			if (_variableStore != null)
				_variableStore.ResetVariables(resetSavedVars);
		}

		public void ResetAllVariables(bool resetSavedVars)
		{
			ResetVariables(resetSavedVars);
			foreach (var record in this)
			{
				var f = record as MpsFolder;
				if (f != null)
					f.ResetAllVariables(resetSavedVars);
			}
		}

		public void ResetVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			if (_variableStore != null)
				_variableStore.ResetVariables(userData, resetSavedVars);
		}

		public void ResetAllVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			ResetVariables(userData, resetSavedVars);
			foreach (var record in this)
			{
				var f = record as MpsFolder;
				if (f != null)
					f.ResetAllVariables(userData, resetSavedVars);
			}
		}

		//---------------------------------------------------------
		// DataRecord overrides
		//---------------------------------------------------------
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			MpsFolder folder = (srcRecord as MpsFolder);
			if (folder == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			if (bCopy == true)
			{
				// A copy shares the source's macro folder and variable store objects, while a
				// clone keeps its own.
				_macroFolder = folder._macroFolder;
				_variableStore = folder._variableStore;
			}

			//
			// Copy properties
			//
			_properties = folder._properties.Clone();

			_themeGuid = folder._themeGuid;

			return true;
		}

		//---------------------------------------------------------
		// I/O Methods
		//---------------------------------------------------------
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			//
			// read object format version
			//
			byte readVersion = reader.ReadByte();

			//
			// read data
			// 
			_themeGuid = ReadWriteHelper.ReadGuid(reader);

			// Version 1 data ends after the theme guid; the property list keeps its freshly built
			// empty state.
			if (readVersion > _versionNoProperties)
				_properties.Load(reader);

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			// 
			// Write up the inheritance chain first 
			//
			if (!base.WriteData(writer))
				return false;

			//
			// Write object format version
			//
			writer.Write(_currentVersion);
			//
			//write data
			//
			ReadWriteHelper.WriteGuid(writer, _themeGuid);
			// Always written at the current version, so older files are upgraded on their next
			// save.
			_properties.Save(writer);

			return true;
		}

		protected override void OnAdd(DataRecord record)
		{
			//
			// Check for specific type that we are interested in
			//
			if (record.ObjectTypeID == 1020)
			{
				MpsSystemFolder folder = record as MpsSystemFolder;
				if (folder != null)
				{
					//
					// Setup references by folder type
					//
					switch (folder.FolderType)
					{
						case SysFolderType.Macros: _macroFolder = folder; break;
					}
				}
			}
			else if (record.ObjectTypeID == 1033)
			{
				// A later store of type 1033 replaces the reference to an earlier one.
				_variableStore = record as MpsVariableStore;
			}

			//      
			// Call base implementation
			//     
			base.OnAdd(record);
		}

		protected override void OnRemove(DataRecord record)
		{
			//
			// Check for specific type that we are interested in
			//
			if (record == _macroFolder)
			{
				_macroFolder = null;
			}
			else if (record == _variableStore)
			{
				_variableStore = null;
			}

			//      
			// Call base implementation
			//     
			base.OnRemove(record);
		}
	}
}
