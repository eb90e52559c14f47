using System;
using System.Collections.Generic;
using Common.NetStandard.RubiconInterface;
using Common.NetStandard;


namespace DataManager
{
    /// <summary>
    /// A folder that also indexes children by name in a dictionary for constant-time lookup.
    /// Records with a null or empty name are listed but not indexed, and a duplicate name replaces
    /// the older entry in the index.
    /// </summary>
    public class SortedDataFolder : DataFolder
    {
        #region Fields

        private Dictionary<string, DataRecord>      _nameHash;

        #endregion // Fields


        #region Properties

        public override int ObjectTypeID
        {
            get { return (int)DataObjectType.SortedFolder; }
        }

        #endregion // Properties


        #region Constructor

        public SortedDataFolder()
            : base()
        {
            Init(false);
        }

        public SortedDataFolder(string name)
            : base(name)
        {
            Init(false);
        }

        /// <summary>
        /// With isCaseSensitive, name lookups here match case exactly, unlike the base folder's
        /// scan.
        /// </summary>
        public SortedDataFolder(string name, bool isCaseSensitive)
            : base(name)
        {
            Init(isCaseSensitive);
        }

        private void Init(bool isCaseSensitive)
        {
            _nameHash = null;
            if (isCaseSensitive)
            {
                _nameHash = new Dictionary<string, DataRecord>(StringComparer.Ordinal);
            }
            else
            {
                _nameHash = new Dictionary<string, DataRecord>(StringComparer.OrdinalIgnoreCase);
            }
        }

        #endregion // Constructor


        #region Public Methods and Properties

        public override DataRecord GetRecord(string recordName)
        {
            DataRecord rec;
            // A null recordName makes TryGetValue throw rather than return null.
            if (!_nameHash.TryGetValue(recordName, out rec))
                return null;

            return rec;
        }


        public IList<DataRecord> GetRecords(Predicate<string> predicate)
        {
            List<DataRecord>        dataRecords = new List<DataRecord>();
            // Keys come in dictionary order, not the folder's display order.
            foreach(string recname in _nameHash.Keys)
            {
                if (predicate.Invoke(recname))
                {
                    dataRecords.Add(_nameHash[recname]);
                }
            }
            return dataRecords;
        }

        #endregion // Public Methods and Properties


        #region Overridden Methods

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            SortedDataFolder from = srcRecord as SortedDataFolder;
            if (from == null)
                return false;
            if (!base.CopyOrClone(from, bCopy))
                return false;
            // The index is copied on both copy and clone and keeps the source's comparer, so case
            // sensitivity carries over.
            _nameHash = new Dictionary<string, DataRecord>(from._nameHash, from._nameHash.Comparer);

            return true;
        }

        #endregion // Overridden Methods


        #region New Helper Methods

        protected override void OnAdd(DataRecord record)
        {
            if (!String.IsNullOrEmpty(record.Name))
                _nameHash[record.Name] = record;

            base.OnAdd(record);
        }


        protected override void OnRemove(DataRecord record)
        {
            // Records with a null or empty name were never indexed, and a name's entry is dropped
            // only while it points to this record, so another child of that name stays indexed.
            DataRecord indexed;
            if (!String.IsNullOrEmpty(record.Name) && _nameHash.TryGetValue(record.Name, out indexed) && Object.ReferenceEquals(indexed, record))
                _nameHash.Remove(record.Name);
            base.OnRemove(record);
        }


        /// <summary>
        /// Keeps the index in step after a child is renamed; the old key, if it points to this
        /// record, is dropped before the new one is added.
        /// </summary>
        protected override bool InternalOnRenameChildRecord(DataRecord record, string oldName)
        {
            // record's name has already been modified to be its new name,
            // so the oldName is a nice thing to get from the caller.

            DataRecord indexed;
            if (!String.IsNullOrEmpty(oldName) && _nameHash.TryGetValue(oldName, out indexed) && Object.ReferenceEquals(indexed, record))
                _nameHash.Remove(oldName);
            if (!String.IsNullOrEmpty(record.Name))
                _nameHash[record.Name] = record;

            return true;
        }

        #endregion // New Helper Methods
    }
}
