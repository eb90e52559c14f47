/*
 * Represents one page record in a folder. The page content lives in alternate stream 0 and its
 * thumbnail in stream 1, and the record body ends with a small versioned trailer. LoadPage and
 * SavePage pass the underlying Stream of slot 0 to a caller-supplied Page, so the record only
 * moves bytes and the Page parses them. NextPage, PrevPage, FirstPage and LastPage walk the
 * siblings in the first parent folder and skip records whose type ID is not the page type.
 * ReadData and WriteData call the base class first, because the page trailer follows the base data
 * in the same stream.
 */
using System;
using System.IO;
using System.Xml.XPath;

using PelteMex.Atom;
using DataManager;

namespace ProjectSys
{
    public class MpsPage : MpsFolder
    {
        /// <summary>
        /// Streams written with version 1 or lower still contain a property list after the version
        /// byte.
        /// </summary>
        private const byte _versionHadProperties = 1;
        /// <summary>
        /// From version 3 on, a reconfigure flag byte follows the version byte.
        /// </summary>
        private const byte _versionHadReconfigure = 3;
        /// <summary> The current version of MpsContent read/write logic. </summary>
        private const Byte _currentVersion = 3;
        /// <summary>
        /// Persisted as a single byte by WriteData; in this class it is set only by Init and
        /// ReadData.
        /// </summary>
        private bool _bReconfigure;

        public const int PAGE_STREAM_INDEX = 0;
        public const int PAGE_THUMBNAIL_STREAM_INDEX = 1;

        /// <summary>
        /// Tells the base folder which alternate stream slot holds this page's thumbnail.
        /// </summary>
        protected override int THUMBNAIL_STREAM_INDEX { get { return PAGE_THUMBNAIL_STREAM_INDEX; } }

        public override int ObjectTypeID
        {
            get { return (int)MpsObjectType.Page; }
        }

        public int ProjectId
        {
            // Taken from the record ID of the first parent folder.
            get { return base.FirstParent.RecordID; }
        }

        public MpsPage()
            : base()
        {
            Init();
        }

        public MpsPage(string name)
            : base(name)
        {
            Init();
        }

        private void Init()
        {
            _bReconfigure = false;
        }

        public void LoadPage(Page page)
        {
            ArgumentNullException.ThrowIfNull(page);

            // A missing stream is an exception here, while SavePage reports failure only through
            // its return value.
            DataRecord.AltStream pageStream = this.GetAltStream(PAGE_STREAM_INDEX);
            if (pageStream == null)
            {
                throw new InvalidDataException("Failed load page stream.");
            }

            // Page.Load reads straight from the underlying stream, and its bool result becomes the
            // result of the stream load.
            bool success = pageStream.Load(delegate(BinaryReader reader, object tag) { return page.Load(reader.BaseStream); });
            if (!success)
            {
                throw new InvalidDataException("Failed to load page");
            }
        }

        public bool SavePage(Page page)
        {
            // Only slot 0 is written; page.Save receives the raw underlying stream and its result
            // is returned.
            return base.SaveSpecificAltStream(PAGE_STREAM_INDEX, delegate(BinaryWriter writer, object tag) { return page.Save(writer.BaseStream); });
        }

        public MpsPage NextPage()
        {
            // The scan starts just after this record and moves forward until the folder indexer
            // yields null, returning the first sibling with the page type ID; e.g. siblings [A
            // page, folder, B page] searched from A return B.
            DataFolder folder = this.FirstParent;
            if (folder != null)
            {
                int idx = folder.IndexOf(this) + 1;
                DataRecord rec;
                while ((rec = folder[idx]) != null)
                {
                    if (rec.ObjectTypeID == ObjectTypeID)
                    {
                        return rec as MpsPage;
                    }
                    ++idx;
                }
            }
            return null;
        }

        public MpsPage PrevPage()
        {
            DataFolder folder = this.FirstParent;
            if (folder != null)
            {
                // Mirrors NextPage, walking backward from the index just before this record.
                int idx = folder.IndexOf(this) - 1;
                DataRecord rec;
                while ((rec = folder[idx]) != null)
                {
                    if (rec.ObjectTypeID == ObjectTypeID)
                    {
                        return rec as MpsPage;
                    }
                    --idx;
                }
            }
            return null;
        }

        public MpsPage FirstPage()
        {
            DataFolder folder = this.FirstParent;
            if (folder != null)
            {
                // The scan starts at index 0, so the result can be this page itself.
                int idx = 0;
                DataRecord rec;
                while ((rec = folder[idx]) != null)
                {
                    if (rec.ObjectTypeID == ObjectTypeID)
                    {
                        return rec as MpsPage;
                    }
                    ++idx;
                }
            }
            return null;
        }

        public MpsPage LastPage()
        {
            DataFolder folder = this.FirstParent;
            if (folder != null)
            {
                // The scan starts at the last index and walks backward, so it can also return this
                // page.
                int idx = folder.Count - 1;
                DataRecord rec;
                while ((rec = folder[idx]) != null)
                {
                    if (rec.ObjectTypeID == ObjectTypeID)
                    {
                        return rec as MpsPage;
                    }
                    --idx;
                }
            }
            return null;
        }

        public override MpsPage GetRelativePage(string path)
        {
            // The path is resolved from the parent folder, so a sibling is reached by its name
            // alone; the cast gives null when the record found is of another type.
            DataFolder folder = this.FirstParent;
            if (folder != null)
                return folder.GetRecordRelative(path) as MpsPage;
            else
                return null;
        }

        public override MpsProject GetRelativeProject(string path)
        {
            DataFolder folder = this.FirstParent;
            if (folder != null)
                return folder.GetRecordRelative(path) as MpsProject;
            else
                return null;
        }

        public override MpsFolder GetRelativeFolder(string path)
        {
            DataFolder folder = this.FirstParent;
            if (folder != null)
                return folder.GetRecordRelative(path) as MpsFolder;
            else
                return null;
        }

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            // Sources of other types are rejected before the base copy runs.
            if (srcRecord is MpsPage == false)
            {
                return false;
            }

            if (base.CopyOrClone(srcRecord, bCopy) == false)
            {
                return false;
            }

            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (base.ReadData(reader) == false)
            {
                return false;
            }

            // Version 2 streams carry neither the property list nor the reconfigure byte.
            byte version = reader.ReadByte();
            if (version <= _versionHadProperties)
            {
                // The legacy property list is loaded into a local only so the reader moves past
                // its bytes.
                ContentPropertyList props = new ContentPropertyList();
                props.Load(reader);
            }

            // Below version 3 no flag is read, and _bReconfigure keeps its value from Init.
            if (version >= _versionHadReconfigure)
            {
                // Any nonzero byte counts as true.
                byte reconfig = reader.ReadByte();
                if (reconfig == 0)
                {
                    _bReconfigure = false;
                }
                else
                {
                    _bReconfigure = true;
                }
            }

            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (base.WriteData(writer) == false)
            {
                return false;
            }

            // The current version is always written, so every saved trailer has the reconfigure
            // byte and no property list.
            writer.Write(_currentVersion);

            byte reconfig;
            if (_bReconfigure == true)
            {
                reconfig = 1;
            }
            else
            {
                reconfig = 0;
            }
            writer.Write(reconfig);

            return true;
        }
    }
}
