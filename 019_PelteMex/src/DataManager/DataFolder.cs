using Common.NetStandard;
using Common.NetStandard.RubiconInterface;
using PelteMex.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace DataManager
{
    /// <summary>
    /// A folder record whose children are kept in display order in _contents; child records hold
    /// the folder relationship, and this class only keeps the list in step through OnAdd and
    /// OnRemove.
    /// </summary>
    public class DataFolder : DataRecord, IEnumerable<DataRecord>
    {
        #region Sub Classes

        /////////////////////////////////////////////////////////////////////////////////////

        public class RecordCollection : IEnumerable<DataRecord>
        {
            #region Fields

            private DataFolder _owner;
            private DataRecordType _type;

            #endregion // Fields

            #region Constructor

            public RecordCollection(DataFolder owner,
                                    DataRecordType type)
            {
                _owner = owner;
                _type = type;
            }

            #endregion // Constructor

            #region IEnumerable<T> implementation

            /// <summary>
            /// Iterates the owner's list directly, so changing the folder while enumerating throws
            /// from the underlying List enumerator.
            /// </summary>
            public IEnumerator<DataRecord> GetEnumerator()
            {
                foreach (DataRecord rec in _owner._contents)
                {
                    if (rec.RecordType == _type)
                        yield return rec;
                }
            }

            #endregion // IEnumerable<T> implementation

            #region IEnumerable implementation

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion // IEnumerable implementation
        }

        #endregion // Sub Classes

        #region Fields

        /// <summary>
        /// Written as the first byte after the base record data; ReadData reads it and ignores its
        /// value.
        /// </summary>
        private const byte  _currentVersion = 1;

        private List<DataRecord>        _contents;
        private RecordCollection        _fileCollection;
        private RecordCollection        _folderCollection;
        /// <summary>
        /// Child record IDs read from the stream, held only until InternalResolveLoad turns them
        /// into records and clears this to null.
        /// </summary>
        private int[]                   _recIDs;
        /// <summary>
        /// Written streams are padded up to a multiple of this size.
        /// </summary>
        private const int               _minFolderSize   = 128;

        #endregion // Fields

        #region Properties

        public override DataRecordType RecordType
        {
            get { return DataRecordType.Folder; }
        }

        public override int ObjectTypeID
        {
            get { return (int)DataObjectType.Folder; }
        }

        /// <summary>
        /// Retrieves a collection having only file type content records
        /// </summary>
        public RecordCollection FileCollection
        {
            get { return _fileCollection; }
        }

        /// <summary>
        /// Retrieves a collection having only folder type content records
        /// </summary>
        public RecordCollection FolderCollection
        {
            get { return _folderCollection; }
        }

        /// <summary>
        /// Returns the content item at a particular offset
        /// </summary>
        public DataRecord this[int index]
        {
            get 
            { 
                // Out-of-range indexes give null instead of throwing.
                if (index < 0 || index >= _contents.Count)
                {
                    return null;
                }
                return _contents[index]; 
            }
        }

        /// <summary>
        /// Returns the count of contents in this folder
        /// </summary>
        public int Count
        {
            get { return _contents.Count; }
        }

        #endregion // Properties

        #region Constructor

        public DataFolder()
        {
            Init();
        }

        public DataFolder(string name)
            : base(name)
        {
            Init();
        }

        private void Init()
        {
            _contents = new List<DataRecord>();
            _fileCollection = new RecordCollection(this, DataRecordType.File);
            _folderCollection = new RecordCollection(this, DataRecordType.Folder);
        }

        #endregion // Constructor

        #region IEnumerable<DataRecord> implementation

        public IEnumerator<DataRecord> GetEnumerator()
        {
            return _contents.GetEnumerator();
        }

        #endregion // IEnumerable<DataRecord> implementation

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion // IEnumerable implementation

        #region Public Methods

        public int IndexOf(DataRecord record)
        {
            return _contents.IndexOf(record);
        }


        public bool SetOrderOf(DataRecord record, DataRecord afterRecord, bool movingAfter = true)
        {
            if (record == null || afterRecord == null)
                return false;
            int record1 = _contents.IndexOf(record);
            int after = _contents.IndexOf(afterRecord);
            if (record1 < 0 || after < 0)
                return false;
            // Removing the record first shifts every later item down by one, so the target index
            // must be lowered when the record sits before it.
            if (record1 < after)
                --after;
            _contents.Remove(record);
            // With movingAfter the record lands just after afterRecord, otherwise just before it;
            // the new order is saved at once.
            if (movingAfter)
                _contents.Insert(after+1, record);
            else
                _contents.Insert(after, record);
            return Save();
        }


        /// <summary>
        /// Determines if this folder contains a specific item
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            return (GetRecord(name) != null);
        }

        /// <summary>
        /// Generates a unique name (suitable for a new content item) based on an existing
        /// name that may already exist in ths folder.
        /// </summary>
        /// 
        /// <example>
        /// Given a folder containing the items: 
        ///     foo
        ///     foo 2
        ///     foo 3
        ///     
        /// GenerateUniqueName("foo") yeilds "foo-1" (stripNumerics == false)
        /// GenerateUniqueName("foo") yeilds "foo 1" (stripNumerics == true)
        /// GenerateUniqueName("baz") yeilds "baz"
        /// </example>
        ///
        /// <param name="baseName"></param>
        /// <returns></returns>
        public string GenerateUniqueName(string baseName)
        {
            return GenerateUniqueName(baseName, false);
        }
        public string GenerateUniqueName(string baseName, bool stripNumerics)
        {
            return GenerateUniqueName(baseName, stripNumerics ? "{0} {1}" : "{0}-{1}", stripNumerics);
        }
        /// <summary>
        /// Format gets the base name as {0} and the counter as {1}. Names are compared without
        /// regard to case, so "FOO-1" blocks "foo-1".
        /// </summary>
        public string GenerateUniqueName(string baseName, string format, bool stripNumerics)
        {
            if (string.IsNullOrEmpty(baseName))
                baseName = "New Item";
            if (stripNumerics)
                baseName = NameValidator.BaseName(baseName);
            if (Contains(baseName))
            {
                int off = 1;
                string newName = null;
                // Tries counters 1 to 999 only; if all are taken the base name is returned
                // unchanged even though it already exists.
                while (off < 1000)
                {
                    // Try the next off.
                    newName = string.Format(format, baseName, off);
                    if (!Contains(newName))
                    {
                        // This one doesn't exist, it's our winner.
                        baseName = newName;
                        break;
                    }
                    ++off;
                }
            }
            return baseName;
        }


        /// <summary>
        /// Validate the name, determine if there are other conflicts that prevent using this name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="exceptRecordId"></param>
        /// <param name="overwriteTypeID"></param>
        /// <param name="errString"></param>
        /// <param name="overwriteID"></param>
        public bool ValidateName(string name, int exceptRecordId, string objName, int overwriteTypeID, out string errString, out int overwriteID)
        {
            overwriteID = -1;
            errString = null;
            TranslatableString nameErr;
            if (!NameValidator.NameIsValid(NameValidator.Type.File, name, objName, out nameErr))
            {
                errString = nameErr.ToString();   // Just take the English for now.
                return false;
            }
            DataRecord exist = GetRecord(name);
            if (exist == null || exist.RecordID == exceptRecordId)
            {
                errString = null;
                return true;
            }
            bool bRtn = false;
            if (overwriteTypeID >= 0)
            {
                if (exist.ObjectTypeID == overwriteTypeID)
                {
                    overwriteID = exist.RecordID;
                    errString = "Another " + objName + " with this name already exists, overwrite?";
                    bRtn = true;
                }
            }
            if (!bRtn)
            {
                errString = "Another item with this name already exists.";
            }
            return false;
        }

        /// <summary>
        /// Retrieves a contained DataRecord based on its RecordID
        /// </summary>
        /// <returns></returns>
        public DataRecord GetRecord(int recordID)
        {
            foreach (DataRecord rec in _contents)
            {
                if (rec.RecordID == recordID)
                    return rec;
            }
            return null;
        }

        /// <summary>
        /// Retrieves a contained DataRecord based on its record name
        /// </summary>
        /// <param name="recordName"></param>
        /// <returns></returns>
        public virtual DataRecord GetRecord(string recordName)
        {
            // Linear scan matching names without regard to case; the first match wins if
            // duplicates exist.
            foreach (DataRecord rec in _contents)
            {
                if (String.Equals(rec.Name, recordName, StringComparison.OrdinalIgnoreCase))
                    return rec;
            }
            return null;
        }

        /// <summary>
        /// Retrieves a contained DataFolder based on its record name
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public virtual DataFolder GetFolder(string folderName)
        {
            foreach (DataRecord rec in _contents)
            {
                if (rec.IsFolder && 
                    String.Equals(rec.Name, folderName, StringComparison.OrdinalIgnoreCase))
                    return rec as DataFolder;
            }
            return null;
        }

        /// <summary>
        /// Retrieves a descendant DataRecord (either file or folder or root folder) given a relative path 
        /// from this folder.  The path elements may be names relavtive to the current folder or may be 
        /// absolute, starting with \\ or / .  Relative times may include . for the current folder level or 
        /// .. to indicate one level up.
        /// </summary>
        /// <param name="recordPath"></param>
        /// <returns></returns>
        public DataRecord GetRecordRelative(string recordPath)
        {
            if (recordPath == null || recordPath.Length == 0)
                return null;

            // Get the start folder.
            bool bRoot = (recordPath[0] == '\\' || recordPath[0] == '/') ? true : false;

            int off = 0;

            // Empty entries are removed, so doubled or trailing slashes are ignored and "/" alone
            // yields the start folder.
            string[] pieces = recordPath.Split(new char[2]{'\\', '/'}, StringSplitOptions.RemoveEmptyEntries);

            DataManager mngr = DataManager;
            DataFolder through = this;
            {
                if (bRoot)
                {
                    if (mngr == null)
                        return null;
                    through = mngr.RootFolder;
                    if (mngr.RootFolder != mngr.DefaultFolder)
                    {
                        // Currently rooted in a typewriter, only allow access to the typewriter contents by using the full path.
                        through = mngr.DefaultFolder;
                        if (pieces.Length > 0 && String.Equals(pieces[0], mngr.DefaultFolder.Name, StringComparison.OrdinalIgnoreCase))
                            ++off;
                    }
                }
                if (off >= pieces.Length)
                    return through;
            }

            // Now iterate through the remaining pieces.
            while (through != null && off < pieces.Length)
            {
                string  subRecStr = pieces[off];
                bool    bLast = (off == (pieces.Length - 1));

                if (!String.Equals(subRecStr, "."))     // "." is a no-op
                {
                    if (String.Equals(subRecStr, DataRecord.PARENT_DIR_DOUBLEDOT))
                    {
                        DataRecord.ParentFolderCollection parents = through.ParentFolders;
                        if (parents == null || parents.Count <= 0)
                            return null;
                        through = parents[0];
                    }
                    else
                    {
                        DataRecord subRec = through.GetRecord(subRecStr);
                        if (subRec == null)
                            return null;

                        if (bLast)
                            return subRec;

                        if (subRec.RecordType == DataRecordType.File)
                            return null;
                        else if (subRec.RecordType == DataRecordType.Folder ||
                            subRec.RecordType == DataRecordType.RootFolder)
                            through = (DataFolder)subRec;
                    }
                }
                // Reached when the last piece was "." or "..", so the folder arrived at is the
                // result.
                if (bLast)
                    return through;
                ++off;
            }

            return null;
        }

        /// <summary>
        /// Returns an unordered (but sorted if requested) collection of DataRecords in this folder
        /// </summary>
        /// <returns></returns>
        public List<DataRecord> GetContents(bool bSort)
        {
            List<DataRecord> contents = new List<DataRecord>(_contents.Count);
            foreach (DataRecord rec in _contents)
            {
                contents.Add(rec);
            }

            if (bSort)
                contents.Sort(SortRecordName);

            return contents;
        }

        /// <summary>
        /// Returns an unordered collection of DataRecords of file record type in this folder
        /// </summary>
        /// <returns></returns>
        public List<DataRecord> GetFiles(bool bSort)
        {
            List<DataRecord> contents = new List<DataRecord>();
            foreach (DataRecord rec in _contents)
            {
                if (rec.RecordType == DataRecordType.File)
                    contents.Add(rec);
            }

            if (bSort)
                contents.Sort(SortRecordName);

            return contents;
        }

        /// <summary>
        /// Returns an unordered collection of DataRecords of folder record type in this folder
        /// </summary>
        /// <returns></returns>
        public List<DataFolder> GetFolders(bool bSort)
        {
            List<DataFolder> contents = new List<DataFolder>();
            foreach (DataRecord rec in _contents)
            {
                if (rec.RecordType == DataRecordType.Folder)
                    contents.Add((DataFolder)rec);
            }

            if (bSort)
                contents.Sort(SortRecordName);

            return contents;
        }

        /// <summary>
        /// Adds a record to this DataFolder
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public DataRecord Add(DataRecord record)
        {
            if (record == null)
                return null;

            return record.AddTo(this);
        }

        public bool Insert(DataRecord record, DataRecord afterRecord)
        {
            // The record is added before ordering; if afterRecord is not in this folder,
            // SetOrderOf returns false and the record stays at the end.
            DataRecord newRec = this.Add(record);

            if (record == null)
                return false;
            return SetOrderOf(newRec, afterRecord, true);
        }


        /// <summary>
        /// Removes a record from this tree. This call deletes the record from any
        /// underlying datastore if this is the last remaining reference
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool Remove(DataRecord record)
        {
            return Remove(record, true);
        }

        /// <summary>
        /// Removes a record from this tree.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="deleteIfLastRef"> Delete from the underlying datastore if this is the last remaining reference
        /// </param>
        /// <returns></returns>
        public bool Remove(DataRecord record, bool deleteIfLastRef)
        {
            if (record == null)
                return false;

            if (!record.RemoveFrom(this, deleteIfLastRef))
                return false;

            return true;
        }

        public bool CopyContentsTo(DataFolder folder, out DataRecord[] newRecs)
        {
            if (folder == null)
            {
                newRecs = null;
                return false;
            }
            DataManager fromMngr = DataManager;
            // Locks the target manager and, when different, the source manager too; passing null
            // when they match keeps the same manager from being locked twice.
            using (new SyncAutoLock(folder.DataManager))
            using (new SyncAutoLock(fromMngr != folder.DataManager ? fromMngr : null))
            {
                if (!InternalSaveAllInRecordList(fromMngr, folder.DataManager, _contents, DataRecord.SaveRecurseType.All,
                        true, folder, out newRecs))
                    return false;
            }
            return true;
        }

        #region Record Listing Methods

        protected virtual void OnAdd(DataRecord record)
        {
            if (record != null)
                _contents.Add(record);
        }

        protected virtual void OnRemove(DataRecord record)
        {
            if (record != null)
                _contents.Remove(record);
        }

        #endregion // Record Listing Methods

        #endregion // Public Methods

        #region Overridden Methods

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            DataFolder from = srcRecord as DataFolder;
            if (from == null)
                return false;
            if (!base.CopyOrClone(srcRecord, bCopy))
                return false;
            // On copy the child list is duplicated shallowly, so both folders refer to the same
            // child records; on clone the list is left as created.
            if (bCopy)
                _contents = new List<DataRecord>(from._contents);

            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
                return false;

            reader.ReadByte();          // version

            // The count is checked against the bytes left in a seekable stream, at 4 bytes per ID,
            // so a corrupt count cannot force a huge allocation.
            int recIDCount = reader.ReadInt32();
            if (recIDCount < 0)
                return false;
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && recIDCount > (stream.Length - stream.Position) / sizeof(int))
                return false;
            if (recIDCount == 0)
                _recIDs = Array.Empty<int>();
            else
                _recIDs = new int[recIDCount];
            for (int ndx=0; ndx<recIDCount; ++ndx)
            {
                _recIDs[ndx] = reader.ReadInt32();
            }
            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
                return false;

            writer.Write(_currentVersion);

            writer.Write(_contents.Count);
            if (!InternalWriteRecordList(writer, _contents))
                return false;

            // Rounds up to the next full block, always adding room: a length of 200 becomes 256,
            // and a length of exactly 256 becomes 384.
            int curLength = (int)writer.BaseStream.Length;
            int correctLength = (((curLength + _minFolderSize) / _minFolderSize) * _minFolderSize);
            if (curLength < correctLength)
            {
                // Skip beyond to a certain length as a memory optimization technique.
                writer.BaseStream.SetLength(correctLength);
            }

            return true;
        }

        public override bool RecursiveHasAltStreams()
        {
            if (base.RecursiveHasAltStreams())
                return true;
            foreach (DataRecord rec in _contents)
            {
                if (rec.RecursiveHasAltStreams())
                    return true;
            }
            return false;
        }
        #endregion // Overridden Methods

        #region Protected Methods

        protected override DataRecord InternalSaveAll(DataManager fromMngr, DataManager toMngr,
            DataRecord.SaveRecurseType recurseType, bool cloneTree, DataFolder parentRec)
        {
            // When cloning, children are saved against the new copy so it gets them as its
            // contents; otherwise they stay attached to this folder.
            DataFolder ourCopy = cloneTree ? (DataFolder)NewCopyOrClone(false) : this;
            DataRecord.SaveRecurseType myRecurseType = recurseType;

            // Recurse Down
            if (recurseType == DataRecord.SaveRecurseType.OneLevel)
                recurseType = DataRecord.SaveRecurseType.None;
            if (myRecurseType != SaveRecurseType.None && _contents != null &&
                !InternalSaveAllInRecordList(fromMngr, toMngr, _contents, recurseType, cloneTree, ourCopy))
                return null;
             
            if (!InternalSave(fromMngr, toMngr, ourCopy, null, parentRec))
                return null;

            return ourCopy;
        }

        protected override bool InternalAddToFolder(DataRecord record)
        {
            if (record == null)
                return false;
            OnAdd(record);
            return true;
        }

        protected override bool InternalRemoveFromFolder(DataRecord record)
        {
            if (record == null)
                return false;
            OnRemove(record);
            return true;
        }

        protected override bool InternalDelete(DataManager mngr, bool inBatch)
        {
            if (mngr == null)
                return false;

            // Iterates a snapshot because RemoveFrom changes _contents during the loop.
            foreach (DataRecord childRec in this.GetContents(false))
            {
                childRec.RemoveFrom(this, true);
            }

            return base.InternalDelete(mngr, inBatch);
        }

        internal bool InternalResolveLoad(DataManager mngr, bool validateLoad)
        {
            // Called by the Datamanager during load to add record IDs from an initial load onto
            // this folder.
            if (mngr == null || _recIDs == null)
                return false;

            DataRecord  loadRec;
            bool        bDidStrip = false;

            // IDs that no longer exist or fail to attach are dropped; when validateLoad is set the
            // folder is saved so the stored list matches what was kept.
            for (int ndx=0; ndx<_recIDs.Length; ++ndx)
            {
                loadRec = mngr.GetRecord(_recIDs[ndx]);
                if (loadRec != null)
                {
                    if (!loadRec.InternalAddToOnLoad(this))
                        bDidStrip = true;
                }
                else
                {
                    bDidStrip = true;
                }
            }
            if (bDidStrip && validateLoad)
            {
                // Something's off, validate and save if necessary at this point.
                Save();
            }

            // Cleared so the IDs are resolved only once; a later call returns false.
            _recIDs = null;

            return true;
        }
        #endregion // Protected Methods

        #region Private Methods

        // This will sort entries alphabetically, however it also
        // organizes the entries by types, folders first then everything else.
        private int SortRecordName(DataRecord rec1, DataRecord rec2)
        {

            // Folders sort before all other types, including root folders; within a group, names
            // compare ordinally without regard to case.
            if (rec1.RecordType == DataRecordType.Folder && rec2.RecordType != DataRecordType.Folder)
                return -1;

            if (rec2.RecordType == DataRecordType.Folder && rec1.RecordType != DataRecordType.Folder)
                return 1;

            return String.Compare(rec1.Name, rec2.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion // Private Methods
    }
}
