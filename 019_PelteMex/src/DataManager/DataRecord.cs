using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PelteMex.Atom.Render;
using PelteMex.Core;
using Common.NetStandard;

namespace DataManager
{
	/// <summary>
	/// Basic data record object.
	/// </summary>
	public class DataRecord
	{
		// Current version
		private const byte _currentVersion = 1;

		// Path names
		public const char DIR_SEPARATOR_CHAR			= '\\';
		public const char DIR_ALT_SEPARATOR_CHAR		= '/';
		public const string CURRENT_DIR_SINGLEDOT		= ".";
		public const string PARENT_DIR_DOUBLEDOT		= "..";

		#region Internal member variables
		// VFat
		private VFatRecord _vfatRecord;

		// List of parents
		private List<DataFolder> _parentFolders;

		// Owner, if this is an alt stream
		private DataRecord _ownerRec;

		// List of ALT streams associated with this record
		private List<InternalAltStreamRec> _altStreams;

		// Name
		private string _name;

		// Collection wrappers
		private ParentFolderCollection _parentFolderCollection;
		private AltStreamCollection _altStreamCollection;
		#endregion

		/// <summary>
		/// The data manager.
		/// </summary>
		public virtual DataManager DataManager
		{
			get
			{
				// Our owner for ALT streams will know...
				if (_ownerRec != null)
					return _ownerRec.DataManager;

				// We only know our first parent folder...
				if (_parentFolders != null && _parentFolders.Count > 0)
					return _parentFolders[0].DataManager;

				return null;
			}
		}
		/// <summary>
		/// The owner's (e.g., the record who's alt stream this is) official ID.
		/// </summary>
		public int OwnerID
		{
			get { return _vfatRecord._ownerUID; }
		}
		/// <summary>
		/// The record's official ID.
		/// </summary>
		public int RecordID
		{
			get { return _vfatRecord._recordUID; }
		}
		/// <summary>
		/// A record is one of the core data types.
		/// </summary>
		public virtual DataRecordType RecordType
		{
			get { return DataRecordType.File; }
		}
		/// <summary>
		/// Record size in bytes.
		/// </summary>
		public int RecordSize
		{
			get
			{	return _vfatRecord._dataSize > 0 ? _vfatRecord._dataSize : 0; }
		}
		/// <summary>
		/// Record location in the file.
		/// </summary>
		public int RecordLocation
		{
			get	{ return _vfatRecord._recordLoc;	}
		}
		/// <summary>
		/// Type ID is unique per record type declared.
		/// </summary>
		public virtual int ObjectTypeID
		{
			get { return 0; }
		}
		/// <summary>
		/// The name of the record (like a file name).
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Collection of folders containing this record.
		/// </summary>
		public ParentFolderCollection ParentFolders
		{
			get { return _parentFolderCollection; }
		}
		/// <summary>
		/// First folder containing this record...
		/// if this is null then this record is not contained.
		/// </summary>
		public DataFolder FirstParent
		{
			get { return ( _parentFolders != null && _parentFolders.Count > 0 ) ? _parentFolders[0] : null; }
		}
		/// <summary>
		/// Collection of ALT streams owned by this record.
		/// </summary>
		public AltStreamCollection AltStreams
		{
			get { return _altStreamCollection; }
		}
		/// <summary>
		/// Shortcut for count of alt streams.
		/// </summary>
		public int AltStreamCount
		{
			get
			{
				return (_altStreamCollection != null) ? _altStreamCollection.Count : 0;
			}
		}
		/// <summary>
		/// Store an optional object on this record.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// True if this record is a folder.
		/// </summary>
		public bool IsFolder
		{
			get
			{
				return RecordType == DataRecordType.Folder || RecordType == DataRecordType.RootFolder;
			}
		}


		/// <summary>
		/// Construct an empty record.
		/// </summary>
		public DataRecord()
		{
			// A virtual member is called from the constructor here, so subclasses are read before
			// their own constructors run. InternalAltStreamRec yields ObjectTypeID 3 and a
			// SubBlock; other records get a Block.
			_vfatRecord = new VFatRecord(ObjectTypeID,
							RecordType == DataRecordType.AltStream ? VFatBlockType.SubBlock : VFatBlockType.Block);
		}
		/// <summary>
		/// Construct a record with a name.
		/// </summary>
		public DataRecord(string name)
			: this()
		{
			_name = name;
		}
        /// <summary>
        /// Read this record from a stream reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>True on success.</returns>
        public virtual bool ReadData(BinaryReader reader)
		{
			// This skips the version byte written by WriteData. Its value is not checked.
			reader.ReadByte();// skip this
			_name = reader.ReadString();

			return true;
		}
        /// <summary>
        /// Write this record to a stream writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns>True on success.</returns>
        public virtual bool WriteData(BinaryWriter writer)
		{
			writer.Write(_currentVersion);
			// A null name is stored as an empty string, so a null never round-trips.
			writer.Write(_name?? "");

			return true;
		}
        /// <summary>
        /// Copy or Clone this record.
        /// </summary>
        /// <param name="srcRecord">The source record.</param>
        /// <param name="bCopy">True if newly added as copy..
        ///		False if newly moved.</param>
        /// <returns>True on success.</returns>
        public virtual bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			_vfatRecord.CopyOrClone(srcRecord._vfatRecord, bCopy);
			_name = srcRecord._name;

			return true;
		}
        /// <summary>
        /// Creates a new instance of this record and copies/or clones hte values from this record.
        /// </summary>
        /// <returns>New instance of this record.</returns>
        public DataRecord NewCopyOrClone(bool bCopy)
		{
			DataRecord newRec = null;
			// A public parameterless constructor is required. Subclasses without one make this
			// return null, and clone-based saves then fail.
			System.Reflection.ConstructorInfo ctor = GetType().
				GetConstructor(Type.EmptyTypes);

			if (ctor != null)
			{
				newRec = (DataRecord)ctor.Invoke(Array.Empty<object>());
				newRec?.CopyOrClone(this, bCopy);
			}

			return newRec;
		}
        /// <summary>
        /// Renaming a record.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <returns>True on success.</returns>
        public bool Rename(string newName)
		{
			// Fix up the file name
			newName = NameValidator.FixupName((NameValidator.Type)NameValidator.NameTypes.File, newName);

			// Same name so no need
			if (string.Equals(_name, newName))
				return true;

			// Prevent duplicate names in folders...
			if (_parentFolders != null)
			{
				// The rename is refused if any parent already holds the new name. Nothing has
				// changed at that point.
				foreach(DataFolder folder in _parentFolders)
				{
					if (folder.Contains(newName))
						return false;
				}
			}

			// Get the old name in case we need it in a short while
			string oldName = _name;

			// Change the name
			_name = newName;

			// Tell all our parents, so they can make the
			// appropriate data changes.
			if (_parentFolders != null)
			{
				foreach (DataFolder folder in _parentFolders)
					folder.InternalOnRenameChildRecord(this, oldName);
			}

			// Save the record so the new name is there...
			return ( DataManager == null ) ? true : Save();
		}
        /// <summary>
        /// Validate the name (relative to this record type).
        /// </summary>
        /// <param name="name">The name to validate.</param>
        /// <returns>True if it is valid.</returns>
        /// <example>TvkStream.ValidateName("name with spaces.tvk");</example>
        public bool ValidateName(string name)
		{
			return NameValidator.NameIsValid((NameValidator.Type)NameValidator.NameTypes.File, name);
		}
        /// <summary>
        /// Full path name of this record (relative to 1 or many parent folders).
        /// </summary>
        /// <returns>Path name.</returns>
        public string GetFullPathName()
		{
			return GetFullPathName(true);
		}
        /// <summary>
        /// Core to GetFullPathName
        /// </summary>
        /// <param name="includeName">True to include the record's name in the string.</param>
        /// <returns>Path name.</returns>
        private string GetFullPathName(bool includeName)
		{
			// A record with no parent reports just its name. That value is null if the name was
			// never set.
			if (_parentFolders == null || _parentFolders.Count <= 0)
				return _name;

			List<string> pieceList = new List<string>(20);
			int length = 0;

			DataManager mngr = DataManager;
			DataFolder rootFolder = (mngr != null) ?  mngr.DefaultFolder : null;
			DataFolder parentFolder = null;

			// This is the root folder...
			if (this == rootFolder)
				return "\\";

			// Get the first parent who's NOT the root...
			parentFolder = FirstParent;

			// Add actual name
			if (includeName)
			{
				pieceList.Add(_name);
				length += _name.Length;
			}

			while (parentFolder != null)
			{
				// The walk stops at the root, adding an empty piece so the result starts with a
				// backslash. For a record named "a" in "f" under the root, the pieces are a, f, ""
				// and the result is "\f\a".
				if (parentFolder.RecordType == DataRecordType.RootFolder ||
					parentFolder == rootFolder)
				{
					pieceList.Add("");
					break;
				}
				else
				{
					pieceList.Add(parentFolder.Name);
					length += parentFolder.Name.Length;

					// Only the first parent is followed, so a record in several folders reports
					// one path.
					parentFolder = parentFolder.FirstParent;
				}
			}

			// The capacity adds one separator between each pair of pieces.
			length += pieceList.Count - 1;
			StringBuilder buffer = new StringBuilder(length);

			for (int i = pieceList.Count - 1; i >= 0; i--)
			{
				buffer.Append(pieceList[i]);
				if (i > 0)
					buffer.Append('\\');
			}

			return buffer.ToString();
		}
		/// <summary>
		/// What are the different save options...
		/// </summary>
		public enum SaveRecurseType
		{
			None,
			OneLevel,
			All
		}

		/// <summary>
		/// Save this record.
		/// </summary>
		/// <returns>True on success.</returns>
		public virtual bool Save()
		{
			DataManager mngr = DataManager;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				// Used to return a new record that was saved..
				// but with the new interface this is no longer
				// needed.
				return InternalSave(mngr);
			}	
		}
		/// <summary>
		/// Save this record and children.
		/// </summary>
		/// <param name="recurseType">How far to go.</param>
		/// <returns>True on success.</returns>
		public bool SaveAll(SaveRecurseType recurseType)
		{
			DataManager mngr = DataManager;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				// Used to return a new record that was saved..
				// but with the new interface this is no longer
				// needed.
				return (InternalSaveAll(mngr, mngr, recurseType, false, null) != null);
			}
		}
		/// <summary>
		/// Delete this record.
		/// </summary>
		/// <returns>True on success.</returns>
		public bool Delete()
		{
			// This record cannot be deleted
			// remove all citems children instead
			if (RecordType == DataRecordType.RootFolder)
				return false;

			DataManager mngr = DataManager;
			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				return InternalDelete(mngr, false);
			}
		}
		/// <summary>
		/// Add this record to a folder, putting it at the end of the list.
		/// </summary>
		/// <param name="folder">The folder to add to.</param>
		/// <returns>The new record on success...null on failure.</returns>
		public DataRecord AddTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Add);
		}
        /// <summary>
        /// Add this record to a folder, putting the new record AFTER the specified record.
        /// </summary>
        /// <param name="folder">The folder to add to.</param>
        /// <param name="afterRecord">Place the new record after this one.</param>
        /// <returns>The new record on success...null on failure.</returns>
        public DataRecord InsertInto(DataFolder folder, DataRecord afterRecord)
		{
			DataRecord newRec = InternalAddMoveCopyTo(folder, AddTask.Add);

			if (newRec == null)
				return null;

			// Folder can be null...
			if (folder != null)
				folder.SetOrderOf(newRec, afterRecord, true);

			return newRec;
		}
        /// <summary>
        /// Copy this record to a folder.
        /// </summary>
        /// <param name="folder">The folder to add to.</param>
        /// <returns>The new record on success...null on failure.</returns>
        public DataRecord CopyTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Copy);
		}
        /// <summary>
        /// Move this record to a folder.
        /// </summary>
        /// <param name="folder">The folder to add to.</param>
        /// <returns>The new record on success...null on failure.</returns>
        public DataRecord MoveTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Move);
		}
        /// <summary>
        /// Remove this record from a folder.
        /// </summary>
        /// <param name="folder">The folder to remove from.</param>
        /// <param name="deleteIfLastRef">True if this record should be deleted
        ///		if it is no longer referenced by any folders.</param>
        /// <returns>True on success.</returns>
        public bool RemoveFrom(DataFolder folder, bool deleteIfLastRef)
		{
			// This record cannot be removed or deleted
			// remove all citems children instead
			if (RecordType == DataRecordType.RootFolder)
				return false;

			DataManager mngr = DataManager;
			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				return InternalRemoveFrom(mngr, folder, deleteIfLastRef, false);
			}
		}
        /// <summary>
        /// Save to a specific ALT stream index.
        /// If this index does not exist then it (and all previous) are created with an empty stream.
        /// </summary>
        /// <param name="streamIndex">The index number in the list.</param>
        /// <param name="writer">The writer delegate.</param>
        /// <param name="tag">The tag to store with the stream.</param>
        /// <returns>True on success.</returns>
        public bool SaveSpecificAltStream(
			int streamIndex,
			DataWriterDelegate writer, object tag, RecordCompressionEnum compression)
		{
			// Bad index
			if (streamIndex < 0)
				return false;

			// Non existant index
			if (_altStreams == null || streamIndex >= _altStreams.Count)
			{
				// Lazy instantiation
				CreateAltStreamList();

				// Add empty space streams
				for (int i = _altStreams.Count; i < streamIndex; i++)
				{
					AddAltStream(
						delegate(BinaryWriter lclWriter, object lclTag)
						{
							lclWriter.BaseStream.SetLength(128);
							return true;
						},
						null,
						compression);
				}

				// Return the result of the save
				return (AddAltStream(writer, tag, compression) >= 0);
			}
			// Existing index number
			else
				return (SaveAltStream(streamIndex, writer, tag, compression) >= 0);
		}
        /// <summary>
        /// Save to a specific ALT stream index with no tag and the default compression.
        /// </summary>
        public bool SaveSpecificAltStream(int streamIndex, DataWriterDelegate writer)
		{
			return SaveSpecificAltStream(streamIndex, writer, null, RecordCompressionEnum.Default);
		}
        /// <summary>
        /// Save to a specific ALT stream index.
        /// If this index does not exist then it (and all previous) are created with an empty stream.
        /// </summary>
        /// <param name="streamIndex">The index number in the list.</param>
        /// <param name="fileName">The file name.</param>
        public bool SaveSpecificAltStream(int streamIndex, string fileName, RecordCompressionEnum compression)
		{
			// Bad index
			if (streamIndex < 0)
				return false;

			// Non existant index
			if (_altStreams == null || streamIndex >= _altStreams.Count)
			{
				// Lazy instantiation
				CreateAltStreamList();

				// Add empty space streams
				for (int i = _altStreams.Count; i < streamIndex; i++)
				{
					AddAltStream(
						delegate(BinaryWriter lclWriter, object lclTag)
						{
							lclWriter.BaseStream.SetLength(128);
							return true;
						},
						null,
						compression);
				}

				// Return the result of the save
				return (AddAltStream(fileName, compression) >= 0);
			}
			// Existing index number
			else
				return (SaveAltStream(streamIndex, fileName, compression) >= 0);
		}
        /// <summary>
        /// Save to a specific ALT stream index.
        /// If this index does not exist then no save occurs.
        /// </summary>
        /// <param name="streamIndex">The index number in the list.</param>
        /// <param name="writer">The writer delegate.</param>
        /// <param name="tag">The tag to store with the stream.</param>
        /// <param name="compression">Compression setting.</param>
        /// <returns>ALT index on success.</returns>
        public int SaveAltStream(
			int streamIndex,
			DataWriterDelegate writer, object tag, RecordCompressionEnum compression)
		{
			AltStream stream = GetAltStream(streamIndex);

			// A missing index falls back to appending, so the returned index may differ from the
			// one requested.
			if (stream == null)
				return AddAltStream(writer, tag, compression);

			// Return success
			return (stream.Save(writer, tag) ? streamIndex : -1);
		}
        /// <summary>
        /// Save to a specific ALT stream index with a file's contents.
        /// If this index does not exist then no save occurs.
        /// </summary>
        /// <param name="streamIndex">The index number in the list.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="compression">Compression setting.</param>
        /// <returns>ALT index on success.</returns>
        public int SaveAltStream(int streamIndex, string fileName, RecordCompressionEnum compression)
		{
			AltStream stream = GetAltStream(streamIndex);

			if (stream == null)
				return AddAltStream(fileName, compression);

			// Return success
			return (stream.Save(fileName) ? streamIndex : -1);
		}
        /// <summary>
        /// Add a new ALT stream.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="tag">The tag object to pass into the reader or writer delegate.</param>
        /// <param name="compression">Compression setting.</param>
        /// <returns>ALT index on success.</returns>
        public int AddAltStream(
			DataWriterDelegate writer, object tag, RecordCompressionEnum compression)
		{
			DataManager mngr = DataManager;

			// Cannot do this
			if (mngr == null || writer == null)
				return -1;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				// Create the new stream
				InternalAltStreamRec record = new InternalAltStreamRec();

				// Fill the basics
				record._ownerRec = this;
				// The owner ID is set before saving so the stream's header names its owner. If the
				// save fails, the stream is unlinked again.
				record._vfatRecord._ownerUID = _vfatRecord._recordUID;
				record._vfatRecord.SetCompression(compression);

				// Write the new stream data, before
				// we put it in our list
				if (!record.InternalSaveWith(mngr, writer, tag))
				{
					// Unattached
					record._ownerRec = null;
					record._vfatRecord._ownerUID = -1;

					// Bail
					return -1;
				}

				// Lazy instatiation
				CreateAltStreamList();

				// Add to our list
				_altStreams.Add(record);

				return _altStreams.Count - 1;
			}
		}
        /// <summary>
        /// Add a new ALT stream with a specific file's contents.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="compression">Compression setting.</param>
        /// <returns>ALT index on success.</returns>
        public int AddAltStream(string fileName, RecordCompressionEnum compression)
		{
			DataManager mngr = DataManager;

			// Cannot do this
			if (mngr == null || string.IsNullOrEmpty(fileName))
				return -1;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				// Create the new stream
				InternalAltStreamRec record = new InternalAltStreamRec();

				// Fill the basics
				record._ownerRec = this;
				record._vfatRecord._ownerUID = _vfatRecord._recordUID;
				record._vfatRecord.SetCompression(compression);

				// Write the new stream data, before
				// we put it in our list
				if (!record.InternalSaveWith(mngr, fileName))
				{
					// Unattached
					record._ownerRec = null;
					record._vfatRecord._ownerUID = -1;

					// Bail
					return -1;
				}

				// Lazy instatiation
				CreateAltStreamList();

				// Add to our list
				_altStreams.Add(record);

				return _altStreams.Count - 1;
			}
		}
        /// <summary>
        /// Add an existing alt stream to this record.
        /// </summary>
        /// <param name="fromstream">The existing alt stream.</param>
        /// <returns>-1 on failure or ALT stream index on success.</returns>
        public int AddAltStream(AltStream fromstream)
		{
			if (fromstream == null)
				return -1;

			// Copy the data into this new ALT stream
			return fromstream.CopyTo(this);
		}
        /// <summary>
        /// Remove an ALT stream by index number.
        /// </summary>
        /// <param name="streamIndex">The index of the ALT stream.</param>
        /// <returns>True of success.</returns>
        public bool RemoveAltStream(int streamIndex)
		{
			DataManager mngr = DataManager;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				InternalAltStreamRec record = InternalGetAltStream(streamIndex);
				if (record == null)
					return false;

				return InternalRemoveAltStream(mngr, record);
			}
		}
        /// <summary>
        /// Remove an ALT stream by ID.
        /// </summary>
        /// <param name="streamId">The internal record ID...of the ALT stream.</param>
        /// <returns>True of success.</returns>
        public bool RemoveAltStreamByID(int streamId)
		{
			DataManager mngr = DataManager;

			using (SyncAutoLock obj = new SyncAutoLock(mngr))
			{
				InternalAltStreamRec record = FindAltStream(streamId);
				if (record == null)
					return false;

				return InternalRemoveAltStream(mngr, record);
			}
		}
        /// <summary>
        /// Get an ALT stream by index.
        /// </summary>
        /// <param name="streamIndex">The index of the ALT stream.</param>
        /// <returns>ALI stream or null on failure.</returns>
        public AltStream GetAltStream(int streamIndex)
		{
			using (SyncAutoLock obj = new SyncAutoLock(DataManager))
			{
				InternalAltStreamRec record = InternalGetAltStream(streamIndex);
				if (record == null)
					return null;

				// Return wrapper
				return new AltStream(record);
			}
		}
		/// <summary>
		/// Subclasses MAY override this to do more
		/// </summary>
		/// <returns>True if THIS record contains /OR/ ANY of its
		/// contained records have ALT data in them.</returns>
		public virtual bool RecursiveHasAltStreams()
		{
			if (_altStreams != null && _altStreams.Count > 0)
				return true;
			else
				return false;
		}
		#region Collections
        /// <summary>
        /// Collection of folders.
        /// </summary>
        public class ParentFolderCollection : System.Collections.IEnumerable
		{
			private DataRecord _owner;

			private ParentFolderCollection()
			{
			}

			public ParentFolderCollection(DataRecord owner)
			{
				_owner = owner;
			}
            /// <summary>
            /// Count of folders.
            /// </summary>
            public int Count
			{
				// This assumes the list exists; on a record that never had parents it throws
				// instead of returning 0.
				get { return _owner._parentFolders.Count; }
			}

			public DataFolder this[int index]
			{
				get { return _owner._parentFolders[index]; }
			}

			#region IEnumerable Members

			public System.Collections.IEnumerator GetEnumerator()
			{
				return _owner._parentFolders.GetEnumerator();
			}

			#endregion IEnumerable Members
		}
        /// <summary>
        /// Collection of ALT streams.
        /// </summary>
        public class AltStreamCollection :
						System.Collections.Generic.IEnumerable<AltStream>
		{
			private DataRecord _owner;

			private AltStreamCollection()
			{
			}

			public AltStreamCollection(DataRecord owner)
			{
				_owner = owner;
			}

			public int Count
			{
				// This throws if no ALT stream was ever added, so use AltStreamCount for a
				// null-safe count.
				get { return _owner._altStreams.Count; }
			}

			public AltStream this[int index]
			{
				get { return _owner.GetAltStream(index); }
			}

			#region IEnumerable<AltStream> Members

			public System.Collections.Generic.IEnumerator<AltStream> GetEnumerator()
			{
				if (_owner._altStreams != null)
				{
					for(int i = 0; i < _owner._altStreams.Count; i++)
						yield return _owner.GetAltStream(i);
				}
			}

			#endregion IEnumerable Members

			#region IEnumerable Members

			System.Collections.IEnumerator
						System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion IEnumerable Members
		}
		#endregion Collections
		#region Interfaces
        /// <summary>
        /// Wrapper for an ALT data stream.
        /// </summary>
        public class AltStream
		{
			private InternalAltStreamRec _record;

			public DataManager DataManager
			{
				get { return _record.DataManager; }
			}
			public int DataLocation
			{
				get { return _record._vfatRecord.DataLocation; }
			}
			public int DataLength
			{
				get { return _record._vfatRecord._dataSize; }
			}

			public AltStream(DataRecord record)
			{
				// Any record that is not an InternalAltStreamRec becomes null here, and every
				// operation on this wrapper then fails.
				_record = record as InternalAltStreamRec;
			}

            /// <summary>
            /// Load the ALT stream.
            /// </summary>
            /// <param name="reader">The reader method.</param>
            /// <param name="tag">The tag to pass into the reader method.</param>
            /// <returns>True on success.</returns>
            public bool Load(DataReaderDelegate reader, object tag)
			{
				ArgumentNullException.ThrowIfNull(reader, nameof(reader));

				if (_record != null && _record.LoadStream(reader, tag))
					return true;

				return false;
			}
            /// <summary>
            /// Load the ALT stream with no tag.
            /// </summary>
            public bool Load(DataReaderDelegate reader)
			{
				return Load(reader, null);
			}
            /// <summary>
            /// Load an image from the stream.
            /// </summary>
            /// <param name="isInvalidMetaImage">True if the image is not valid for conversion to formats other than metafile's(if metafile was the source) 
            /// wants to hold.
            /// </param>
            /// <returns>IImage on success or null on failure.</returns>
            public IImage LoadImage(out bool isInvalidMetaImage)
			{
				IImage rtrnImg = null;
								// Create the image
				bool bIsInvalidMetaImage = false;
				isInvalidMetaImage = false;

				Load(
					delegate(BinaryReader reader, object tag)
					{
						rtrnImg = ImageFactory.LoadFromReader(reader, out bIsInvalidMetaImage);
						return (rtrnImg != null && rtrnImg.IsValid);
					},
					null);

				isInvalidMetaImage = bIsInvalidMetaImage;

				// The null check also covers the case where the reader delegate never ran, such as
				// a load that failed early.
				if (rtrnImg == null || !rtrnImg.IsValid)
					return null;
				else
					return rtrnImg;

			}
            /// <summary>
            /// Load an image from the stream.
            /// </summary>
            /// <returns>IImage on success or null on failure.</returns>
            public IImage LoadImage()
			{
				bool isInvalidMetaImage;
				return LoadImage(out isInvalidMetaImage);
			}

			/// <summary>
			/// Save to the ALT stream.
			/// </summary>
			/// <param name="writer">The writer method.</param>
			/// <param name="tag">The tag to pass into the writer method.</param>
			/// <returns>True on success.</returns>
			public bool Save(DataWriterDelegate writer, object tag)
			{
				if (writer != null && _record != null && _record.SaveStream(writer, tag))
					return true;

				return false;
			}
            /// <summary>
            /// Save a file to the ALT stream.
            /// </summary>
            /// <param name="fileName">The file name.</param>
            /// <returns>True on success.</returns>
            public bool Save(string fileName)
			{
				if (_record != null && _record.SaveStream(fileName))
					return true;

				return false;
			}
            /// <summary>
            /// Copy this ansing to another record
            /// </summary>
            /// <param name="record">The record.</param>
            /// <returns>The new ALT index or -1 on failure.</returns>
            public int CopyTo(DataRecord record)
			{
				if (record == null)
					return -1;

				DataManager mngrTo = record.DataManager;
				DataManager mngrFrom = DataManager;

				if (mngrFrom == null || mngrTo == null)
					return -1;

				using (SyncAutoLock obj1 = new SyncAutoLock(mngrTo))
				using (SyncAutoLock obj2 = new SyncAutoLock((mngrTo != mngrFrom) ? mngrFrom : null))
				{
					// Create the new stream
					InternalAltStreamRec newRec = new InternalAltStreamRec();

					// Fill the basics
					newRec._ownerRec = record;
					newRec._vfatRecord._ownerUID = record._vfatRecord._recordUID;
					// The compression setting comes from the source's raw flags, so the copy keeps
					// the same compression.
					newRec._vfatRecord.SetCompression(_record._vfatRecord._flags);

					// Copy the data into the new record
					if (!mngrFrom.InternalCopyAltStream(_record._vfatRecord, mngrTo,
						newRec._vfatRecord, newRec))
					{
						// Bail
						return -1;
					}

					// Lazy instatiation
					record.CreateAltStreamList();

					// Add to our list
					record._altStreams.Add(newRec);

					return record._altStreams.Count - 1;
				}
			}
		}
        /// <summary>
        /// Internal ALT stream record object.
        /// </summary>
        internal class InternalAltStreamRec : DataRecord
		{
			public override DataRecordType RecordType
			{
				get { return DataRecordType.AltStream; }
			}
			public override int ObjectTypeID
			{
				get { return 3; }
			}

			public InternalAltStreamRec()
			{
			}

			public bool LoadStream(DataReaderDelegate reader, object tag)
			{
				DataManager mngr = DataManager;

				using (SyncAutoLock obj = new SyncAutoLock(mngr))
				{
					return InternalLoadWith(mngr, reader, tag);
				}
			}
			public bool SaveStream(DataWriterDelegate writer, object tag)
			{
				DataManager mngr = DataManager;

				using (SyncAutoLock obj = new SyncAutoLock(mngr))
				{
					return InternalSaveWith(mngr, writer, tag);
				}
			}
			public bool SaveStream(string fileName)
			{
				DataManager mngr = DataManager;

				using (SyncAutoLock obj = new SyncAutoLock(mngr))
				{
					return InternalSaveWith(mngr, fileName);
				}
			}
		}
		#endregion Interfaces
		#region Internal/Non-pubic methods
        /// <summary>
        /// Create the list of folders containing this record.
        /// </summary>
        private void CreateParentList()
		{
			if (_parentFolders == null)
			{
				_parentFolders = new List<DataFolder>();
				_parentFolderCollection = new ParentFolderCollection(this);
			}
		}
        /// <summary>
        /// Create the list of ALT strems.
        /// </summary>
        private void CreateAltStreamList()
		{
			if (_altStreams == null)
			{
				_altStreams = new List<InternalAltStreamRec>();
				_altStreamCollection = new AltStreamCollection(this);
			}
		}
        /// <summary>
        /// Get an internal alt stream (no lock so we can recurse safely).
        /// </summary>
        /// <param name="streamIndex">Index of the alt stream.</param>
        /// <returns>Alt stream on success, null on failure.</returns>
        private InternalAltStreamRec InternalGetAltStream(int streamIndex)
		{
			if (_altStreams == null || streamIndex < 0 || streamIndex >= _altStreams.Count)
				return null;
			else
				return _altStreams[streamIndex];
		}
        /// <summary>
        /// Find an alt stream by ID.
        /// </summary>
        /// <param name="streamId">The ID.</param>
        /// <returns>Alt stream on success, null on failure.</returns>
        private InternalAltStreamRec FindAltStream(int streamId)
		{
			if (_altStreams == null)
				return null;

			// Special case: no ID ... so return first ALT stream
			if (streamId < 0)
				return ( _altStreams.Count > 0 ) ? _altStreams[0] : null;

			// Search for the stream...
			foreach (InternalAltStreamRec rec in _altStreams)
			{
				if (rec._vfatRecord._recordUID == streamId)
					return rec;
			}

			return null;
		}
        /// <summary>
        /// Load this record.
        /// </summary>
        /// <param name="mngr">The data manager.</param>
        /// <param name="reader">The reader to read the data back in.</param>
        /// <param name="tag">The tag object to pass into the reader delegate.</param>
        /// <returns>True on success.</returns>
        protected bool InternalLoadWith(DataManager mngr, DataReaderDelegate reader, object tag)
		{
			if (mngr == null)
				return false;

			// Let the manager load it
			return mngr.InternalLoadRecord(_vfatRecord, this, reader, tag);
		}
        /// <summary>
        /// Save a record with the underlying DataManager.
        /// </summary>
        /// <param name="mngr">The DataManager.</param>
        /// <returns>True on success.</returns>
        private bool InternalSave(DataManager mngr)
		{
			if (mngr == null)
				return false;

			// Let the manager save it
			return mngr.InternalSaveRecord(_vfatRecord, this, null, null);
		}
        /// <summary>
        /// Save with a writer method.
        /// </summary>
        /// <param name="mngr">DataManager.</param>
        /// <param name="writer">The writer method.</param>
        /// <param name="tag">The tag to pass into the writer method.</param>
        /// <returns>True on success.</returns>
        protected bool InternalSaveWith(DataManager mngr, DataWriterDelegate writer, object tag)
		{
			if (mngr == null)
				return false;

			// Let the manager save it
			return mngr.InternalSaveRecord(_vfatRecord, this, writer, tag);
		}
        /// <summary>
        /// Save with a file's contents.
        /// </summary>
        /// <param name="mngr">DataManager.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>True on success.</returns>
        protected bool InternalSaveWith(DataManager mngr, string fileName)
		{
			if (mngr == null)
				return false;

			// Let the manager save it
			return mngr.InternalSaveRecord(_vfatRecord, this, fileName);
		}
        /// <summary>
        /// Save this record to a different DataManager and allow subclasses to override.
        /// </summary>
        /// <param name="fromMngr">Original source DataManager.</param>
        /// <param name="toMngr">Destination DataManager..
        ///	Can be null which indicates a new record will be added to 'parentRec'
        ///	that only exists in memory and not in any DataManager yet</param>
        /// <param name="recurseType">How far to go.</param>
        /// <param name="cloneTree">If true then this record is created new
        ///		for the destination and any ALT streams are created new also.</param>
        /// <param name="parentRec">The parent record.  The destination record will
        ///		be added to this parent.</param>
        /// <returns>Destination record on success, null on failure.</returns>
        protected virtual DataRecord InternalSaveAll(
			DataManager fromMngr, DataManager toMngr,
			SaveRecurseType recurseType, bool cloneTree, DataFolder parentRec)
		{
			// Can't clone an ALT stream
			if (_ownerRec != null && cloneTree == true)
				return null;

			return InternalSave(fromMngr, toMngr, cloneTree, null, parentRec);
		}

        /// <summary>
        /// Save this record to a different DataManager, creating a new
        /// counterpart first when cloning.
        /// </summary>
        /// <param name="fromMngr">Original source DataManager.</param>
        /// <param name="toMngr">Destination DataManager.</param>
        /// <param name="cloneTree">True to save a new counterpart of this record.</param>
        /// <param name="ownerRec">Owner record if saving ALT streams.</param>
        /// <param name="parentRec">The parent record.  The destination record will
        ///		be added to this parent.</param>
        /// <returns>Destination record on success, null on failure.</returns>
        private DataRecord InternalSave(
			DataManager fromMngr, DataManager toMngr,
			bool cloneTree, DataRecord ownerRec,
			DataFolder parentRec)
		{
			// When cloning, a parameterless-constructed copy of the same runtime type gets the
			// fields with bCopy = false. Otherwise this instance itself is saved.
			DataRecord newMe = cloneTree ? NewCopyOrClone(false) : this;

			if (!InternalSave(fromMngr, toMngr, newMe, ownerRec, parentRec))
				return null;

			return newMe;
		}

        /// <summary>
        /// Save this record to a different DataManager but allow the caller
        ///to pass in a record that will be used as the new record.
        ///So the new record is user defined as opposed to clone or copy.
        /// </summary>
        /// <param name="fromMngr">Original source DataManager.</param>
        /// <param name="toMngr">Destination DataManager.</param>
        /// <param name="newMe">The record that is this records' counterpart on the destination</param>
        /// <param name="ownerRec">Owner record if saving ALT streams.</param>
        /// <param name="parentRec">The parent record.  The destination record will
        ///		be added to this parent.</param>
        /// <returns>True on success.</returns>
        protected bool InternalSave(
			DataManager fromMngr, DataManager toMngr,
			DataRecord newMe, DataRecord ownerRec,
			DataFolder parentRec)
		{
			if (fromMngr == null)
				fromMngr = toMngr;
			if (newMe == null)
				newMe = this;
			// collapseMe is true when saving into a different record instance, such as a clone.
			// Only then are owner and parent links rebuilt and ALT streams copied over.
			bool collapseMe = (newMe != this);

			// Handle ALT stream record stuff
			if (RecordType == DataRecordType.AltStream)
			{
				if (collapseMe && ownerRec != null)
				{
					// Prepare owner
					ownerRec.CreateAltStreamList();
					// The clone is linked to its new owner before the data copy, so it stays in
					// the owner's list even if the copy below fails.
					ownerRec._altStreams.Add((InternalAltStreamRec)newMe);

					// Fix ID
					newMe._vfatRecord._ownerUID = ownerRec._vfatRecord._recordUID;
					newMe._ownerRec = ownerRec;

					if (toMngr != null)
					{
                        // Copy the data into this new ALT stream
                        if (!fromMngr.InternalCopyAltStream(_vfatRecord, toMngr, newMe._vfatRecord, newMe))
							return false;
					}
				}
			}
			// Other records are "written"...
			else
			{
				// Duplicating?
				if (collapseMe && parentRec != null)
					newMe.AddRefToFolder(parentRec);

				// Write out the record(s)
				if (toMngr != null && !newMe.InternalSave(toMngr))
						return false;
			}

			// Now write out all ALT streams...
			if (toMngr != null && collapseMe && _altStreams != null)
			{
				foreach (InternalAltStreamRec stream in _altStreams)
				{
					// A record cannot be in more than one folder...
					// so set 'parentRec' to null!!!!
					if (stream.InternalSave(fromMngr, toMngr, collapseMe, newMe, null) == null)
						return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Delete this record and all its children.
		/// </summary>
		/// <param name="mngr">The DataManager.</param>
		/// <param name="inBatch">True if the reference counts have been taken care of...
		///		</param>
		/// <returns>True on success.</returns>

		protected virtual bool InternalDelete(DataManager mngr, bool inBatch)
		{
			if (mngr == null)
				return false;

			// If we are not in a batch operation then
			// clear this record and all its children of
			// all references to parent folders...
			if (!inBatch)
				InternalClearAllReferences(mngr, null, true);

			// Delete all ALT streams under this
			// record...
			if (_altStreams != null)
			{
				foreach(InternalAltStreamRec stream in _altStreams)
				{
					// We are deleting all references to this
					// stream...
					stream.InternalDelete(mngr, true);
				}
			}

			// Remove this object...
			return mngr.InternalRemoveRecord(_vfatRecord, this);
		}
		/// <summary>
		/// Task to perform as part of InternalAddMoveCopyTo().
		/// </summary>
		private enum AddTask
		{
			Add,
			Move,
			Copy
		}
        /// <summary>
        /// Core method to AddTo(), MoveTo(), and CopyTo().
        /// </summary>
        /// <param name="folder">The folder to associate this record with.</param>
        /// <param name="task">The particular task to perform...Add, Move, or Copy.</param>
        /// <returns>DataRecord on success, null on failure.</returns>
        private DataRecord InternalAddMoveCopyTo(DataFolder folder, AddTask task)
		{
			// Cannot add ALT
			if (_ownerRec != null)
				return null;

			// Cannot add the root folder anywhere
			if (RecordType == DataRecordType.RootFolder)
				return null;

			// Must have destination
			if (folder == null)
				return null;

			DataManager destMngr = folder.DataManager;
			DataManager srcMngr = DataManager;

			// A stored record with ALT streams cannot be moved into a memory-only folder,
			// since its ALT stream data would not survive the move.
			if (srcMngr != null && destMngr == null &&
				task == AddTask.Move && RecursiveHasAltStreams())
			{
					return null;
			}

			using (SyncAutoLock obj1 = new SyncAutoLock(destMngr))
			using (SyncAutoLock obj2 = new SyncAutoLock((destMngr != srcMngr) ? srcMngr : null))
			{
				// References are cleared before InternalAddTo, so the children and their ALT
				// streams are re-added at the destination, which creates the ALT streams there.
				if (task == AddTask.Move && srcMngr != null)
				{
					// All current references must be removed for a move...
					// NOTE: we have to call this BEFORE InternalAddTo becuase we want the
					// child records and their ALT streams to be added as necessary
					// to the destination.  This created ALT streams on the destination.
					InternalClearAllReferences(srcMngr, null, true);
				}

				// Add it for copy or move
				DataRecord newRec = InternalAddTo(srcMngr, destMngr, folder, task);
				if (newRec == null)
					return null;

				// Delete this object now...
				if (task == AddTask.Move && destMngr != srcMngr && srcMngr != null)
					InternalDelete(srcMngr, false);

				return newRec;
			}
		}
        /// <summary>
        /// Add a reference to this object from a folder.
        /// </summary>
        /// <param name="folder">The folder receiving a reference to this object.</param>
        private void AddRefToFolder(DataFolder folder)
		{
			// Lazy instatiation
			CreateParentList();

			// Add to our list
			_parentFolders.Add(folder);

			// Keep a reference to it
			_vfatRecord._refCount = _parentFolders.Count;

			// Send a notify
			folder.InternalAddToFolder(this);
		}
        /// <summary>
        /// Remove a reference to this object from a folder...
        /// Note: DOES NOT SAVE THE RECORD DATA!!!!
        /// </summary>
        /// <param name="folder">The folder losing its reference to this object.</param>
        private void RemoveRefFromFolder(DataFolder folder)
		{
			// Remove from our list
			_parentFolders.Remove(folder);

			// Keep a reference to it
			_vfatRecord._refCount = _parentFolders.Count;

			// Send a notify
			folder.InternalRemoveFromFolder(this);
		}
        /// <summary>
        /// Step leading up to InternalAddMoveCopyTo().
        /// </summary>
        /// <param name="mngr">The source DataManager.</param>
        /// <param name="folderMngr">The destination DataManager.</param>
        /// <param name="folder">The folder to associate this record with.</param>
        /// <param name="task">The task to perform; Add, Move, Or Copy.</param>
        /// <returns>The added record.</returns>
        private DataRecord InternalAddTo(
			DataManager mngr, DataManager folderMngr,
			DataFolder folder, AddTask task)
		{
			DataRecord newRec = this;
			bool addRemCopyMove = false;
			bool baddCopy = false;
			bool addOnly = false;


			if (task == AddTask.Copy)
				baddCopy = true;


			// Old and new storage is same...
			if (mngr == folderMngr)
			{
				// If this is a not memory dependant...
				if (mngr == null)
				{
					// Moving between memory and memory
					if (task == AddTask.Move)
						addOnly = true;
					// Adding or Copying within memory
					else if (task == AddTask.Add)
					{
						// If we are already attached then
						// do a deep copy
						if (_parentFolders != null && _parentFolders.Count > 0)
							baddCopy = true;
						// Otherwise just do a normal add
						else
							addOnly = true;
					}
				}
				// Relocating within system storage...
				else if (task != AddTask.Copy)
				{
					addOnly = true;
				}
			}
			else if (mngr != null)
			{
				// Move from disk to memory...
				if (folderMngr == null)
				{
					// Save it by default...then just set the parent...
					if (task == AddTask.Add)
						baddCopy = true;
					// Save it by default...then just set the parent...AND Remove 'us'...
					else if (task == AddTask.Move)
						addOnly = true;
				}
				else
				{
					baddCopy = true;
				}
			}

			// A reference to the folder is added up front whenever the record itself is reused,
			// which is every case except a deep copy. On failure, the same condition decides
			// whether it is taken back.
			if (addOnly || !baddCopy)
			{
				AddRefToFolder(folder);
			}

			if (addOnly)
			{
				// A reused record only needs its header, which holds the refcount, rewritten at
				// the destination; its data is already stored.
				if (folderMngr != null && !folderMngr.InternalSaveRecordHeader(_vfatRecord))
					addRemCopyMove = true;
			}
			else
			{
				// A copy is saved with cloneTree = baddCopy, so a new record is built and attached
				// to the folder inside InternalSave. When baddCopy is false, this record is saved
				// as is.
				newRec = InternalSaveAll(mngr, folderMngr, SaveRecurseType.All, baddCopy, folder);
				if (newRec == null)
					addRemCopyMove = true;
			}

			// On failure the record gives back the folder reference it added and returns null.
			// Callers such as AddTo therefore get null back.
			if (addRemCopyMove)
			{
				if (addOnly || !baddCopy)
					RemoveRefFromFolder(folder);
				newRec = null;
			}
			else if (folderMngr != null)
			{
				// The folder is saved so its child list on disk includes the new record. This is
				// skipped for memory-only folders.
				folder.Save();
			}


			return newRec;
		}
        /// <summary>
        /// Remove a reference from a folder and delete if the last reference.
        /// </summary>
        /// <param name="mngr">The DataManager.</param>
        /// <param name="folder">The folder to remove this record from.</param>
        /// <param name="deleteIfLastRef">True if this record should be deleted when it has no more references.</param>
        /// <param name="inBatch">True if this operation is part of a larger task.</param>
        /// <returns>True on success.</returns>
        private bool InternalRemoveFrom(DataManager mngr, DataFolder folder, bool deleteIfLastRef, bool inBatch)
		{
			// We won't remove me from ALT streams...
			if (_ownerRec != null)
				return false;

			if (folder == null || _parentFolders == null)
				return false;


			// Will removing this reference mean no references exist?
			if (!inBatch)
			{
				// When this folder will drop its reference, refCount is predicted to drop by one.
				// Deletion happens before the list changes so that InternalDelete still sees the
				// record in its current state.
				int refCount = _vfatRecord._refCount;
				if (_parentFolders.Contains(folder))
					refCount--;

				// Do it first before we remove ourselves...
				// we're in the right state then...
				if (deleteIfLastRef && refCount <= 0)
					InternalDelete(mngr, true);
			}

			// We are there...
			if (!_parentFolders.Remove(folder))
				return false;

			// Fix up our state
			_vfatRecord._refCount = _parentFolders.Count;


			// Write out the data
			if (mngr != null && !inBatch && _vfatRecord._refCount >= 0)
				mngr.InternalSaveRecordHeader(_vfatRecord);

			// Send a notify
			folder.InternalRemoveFromFolder(this);

			// Fix up the underlying folder since
			// the OnRemoveFrom() method may not
			// actually remove the child but rather
			// uses InternalReplaceAndDeleteChildRecord()
			folder.Save();

			return true;
		}
        /// <summary>
        /// Remove an ALT record from this with no checks.
        /// Not thread safe.
        /// </summary>
        /// <param name="mngr">The DataManager.</param>
        /// <param name="record">The record to remove.</param>
        /// <returns>True on success.</returns>
        private bool InternalRemoveAltStream(DataManager mngr,
			InternalAltStreamRec record)
		{
			if (mngr == null)
				return false;

			// Remove...
			_altStreams.Remove(record);

			// Unattach
			record._ownerRec = null;
			record._vfatRecord._ownerUID = -1;

			return record.InternalDelete(mngr, true);
		}
        /// <summary>
        /// Clear all references to this object.
        /// </summary>
        /// <param name="mngr">The root DataManager.</param>
        /// <param name="exceptFolder">Folder whose reference is kept.</param>
        /// <param name="inBatch">False to save this record's header info.</param>
        /// <returns>True on success.</returns>
        private bool InternalClearAllReferences(
			DataManager mngr, DataFolder exceptFolder, bool inBatch)
		{
			if (mngr == null)
				return false;

			if (_parentFolders == null || _parentFolders.Count == 0)
				return true;

			// Copy the folders list...
			foreach(DataFolder folder in new List<DataFolder>(_parentFolders))
			{
				if (folder != exceptFolder)
					InternalRemoveFrom(mngr, folder, false, true);
			}


			// Save the record...
			if (!inBatch)
				mngr.InternalSaveRecordHeader(_vfatRecord);

			return true;
		}

        /// <summary>
        /// Tell any children that this was renamed.  This record has already been updated.
        /// </summary>
        /// <param name="record">The record that was renamed.</param>
        /// <param name="oldName">The old record name before the change.</param>
        /// <returns>False on failure like no memory or an internal inconsistency.</returns>
        protected virtual bool InternalOnRenameChildRecord(DataRecord record, string oldName)
		{
			// By default...do nothing
			return true;
		}

		#endregion Internal/Non-pubic methods
		#region Helper methods
        /// <summary>
        /// Writes a list of records to a specific writer.
        /// </summary>
        /// <param name="writer">The stream writer.</param>
        /// <param name="recList">The list of records.</param>
        /// <returns>True on success.</returns>
        protected bool InternalWriteRecordList(BinaryWriter writer, List<DataRecord> recList)
		{
			if (writer == null || recList == null)
				return false;

			// Only record UIDs are written, one int each, in list order.
			foreach(DataRecord rec in recList)
				writer.Write(rec._vfatRecord._recordUID);

			return true;
		}

        /// <summary>
        /// Save all the records in a dynamically allocated list.
        /// </summary>
        /// <param name="fromMngr">Original source DataManager.</param>
        /// <param name="toMngr">New destination DataManager.</param>
        /// <param name="recList">List of source records.</param>
        /// <param name="recurseType">How far to go.</param>
        /// <param name="cloneTree">True if the record and its children are to be created
        ///		as new records in this DataManager.  The normal scenario is that you are
        ///		reading in a list and want to save it to disk using a method like BackupData().</param>
        /// <param name="parentRec">New destination record to serve as the parent of any
        ///		child records that will be create in the destination DataManager.
        ///		Can be null which indicates a new record(s) will be added to 'parentRec'
        ///		that only exists in memory and not in any DataManager yet</param>
        /// <returns>True on success.</returns>
        protected bool InternalSaveAllInRecordList(
			DataManager fromMngr, DataManager toMngr, List<DataRecord> recList,
			SaveRecurseType recurseType, bool cloneTree, DataFolder parentRec)
		{
			DataRecord[] newRecs;
			return InternalSaveAllInRecordList(fromMngr, toMngr, recList, recurseType, cloneTree, parentRec, out newRecs);
		}

		protected bool InternalSaveAllInRecordList(
			DataManager fromMngr, DataManager toMngr, List<DataRecord> recList,
			SaveRecurseType recurseType, bool cloneTree, DataFolder parentRec,
			out DataRecord[] newRecs)
		{
			if(recList == null)
			{
				newRecs = null;
				return false;
			}
			else
				newRecs = new DataRecord[recList.Count];

			// Write out the recs...
			int index = 0;
			foreach(DataRecord rec in recList)
			{
				DataRecord newRec = rec.InternalSaveAll(fromMngr, toMngr,
					recurseType, cloneTree, parentRec);
				// This stops at the first failure, so newRecs may be partly filled, with nulls
				// after that point.
				if (newRec == null)
					return false;
				newRecs[index++] = newRec;
			}

			return true;
		}
		#endregion Helper methods

		#region Internal/hidden methods

		protected virtual bool InternalRemoveFromFolder(DataRecord record)
		{
			return false;
		}

		protected virtual bool InternalAddToFolder(DataRecord record)
		{
			return false;
		}

		#endregion Internal/hidden methods

		#region Internal DataManager methods

		internal virtual void OnLoad()
		{
		}
		internal bool InternalSetHeaderOnLoad(VFatRecord vfatRecord)
		{
			// Must be same type
			if (vfatRecord == null || vfatRecord._objectTypeID != ObjectTypeID)
				return false;

			// A copy of the loaded header is stored, so this record and the loader do not share
			// one instance.
			_vfatRecord = vfatRecord.NewCopyOrClone(true);
			return true;
		}
		internal bool InternalAddToOnLoad(DataFolder folder)
		{
			if (_ownerRec != null)
				return false;

			// Must have entity
			if (folder == null)
				return false;

			// Already in list?
			if (_parentFolders != null && _parentFolders.Contains(folder))
				return true;

			// Must have dynamic entity
			CreateParentList();

			// Add the folder to parent list
			_parentFolders.Add(folder);

			// Tell the folder
			return folder.InternalAddToFolder(this);
		}
		internal bool InternalAddAltStreamOnLoad(InternalAltStreamRec record)
		{
			// Must have entity
			if (record == null)
				return false;

			// ALT streams CANNOT be added to folders
			if (record._parentFolders != null && record._parentFolders.Count > 0)
				return false;

			// Must be OUR record...
			if (record._ownerRec != null && record._ownerRec != this)
				return false;

			// Must have dynamic list
			CreateAltStreamList();

			// Add the record to the alt stream list
			if (record._ownerRec == null)
			{
				record._vfatRecord._ownerUID = _vfatRecord._recordUID;
				record._ownerRec = this;
				_altStreams.Add(record);
			}

			return true;
		}

		#endregion Internal DataManager methods
	}
	/// <summary>
	/// VFat file (partition) header.
	/// </summary>
	public class VFatFileHeader
	{
		private const long FileToken = 4993446653257139798L;
		private const byte CurrentVersion = 1;
		private const int RecordCounterOfs = 9;

		private int _nextRecordUID;

		/// <summary>
		/// Next record counter.
		/// </summary>
		public int NextRecordUID
		{
			get { return _nextRecordUID; }
		}
		/// <summary>
		/// Increment the internal record counter.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="baseOfs">Write file's base (virutal) offset.</param>
		/// <returns>True on success.</returns>
		public bool IncrementRecordCounter(BinaryWriter writer, uint baseOfs)
		{
			// The counter sits 9 bytes into the header: an 8-byte token, then a 1-byte version.
			// Only the counter is rewritten in place; the rest of the header is left untouched.
			try	{ writer.BaseStream.Seek(baseOfs + RecordCounterOfs, SeekOrigin.Begin); }
			catch { return false; }

			// The counter is bumped in memory only after the seek succeeds, so a failed seek
			// leaves NextRecordUID unchanged. If the write itself throws, the in-memory value is
			// already one ahead of the file.
			_nextRecordUID++;
			writer.Write(_nextRecordUID);

			return true;
		}
		/// <summary>
		/// Prepare the header for a create.
		/// </summary>
		public virtual void Reset()
		{
			_nextRecordUID = 0;
		}
        /// <summary>
        /// Read this header from a stream reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>True on success.</returns>
        public virtual bool ReadData(BinaryReader reader)
		{
			try
			{
				// A wrong token or version rejects the header before _nextRecordUID is touched.
				// Any stream error, such as a short read, also returns false.
				if (reader.ReadInt64() != FileToken)
					return false;

				if (reader.ReadByte() != CurrentVersion)
					return false;

				_nextRecordUID = reader.ReadInt32();

				// These four reads skip the filler ints written by WriteData, so the reader ends
				// exactly past the header.
				reader.ReadInt32();
				reader.ReadInt32();
				reader.ReadInt32();
				reader.ReadInt32();
			}
			catch
			{
				return false;
			}

			return true;
		}
        /// <summary>
        /// Write this header to a stream writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns>True on success.</returns>
        public virtual bool WriteData(BinaryWriter writer)
		{
			try
			{
				// The layout is fixed at 29 bytes: token (8), version (1), next UID (4), then four
				// 4-byte fillers (16). ReadData must consume the same fields in the same order.
				writer.Write(FileToken);
				writer.Write(CurrentVersion);
				writer.Write(_nextRecordUID);

				int filler = 0;

				writer.Write(filler);
				writer.Write(filler);
				writer.Write(filler);
				writer.Write(filler);
			}
			catch
			{
				return false;
			}

			return true;
		}
	}
}
