/*
 * Base record for the project system. It adds a one-byte version after the base data, plus helpers
 * that keep XML documents in alternate streams. LoadXml parses a whole stream and hands a
 * navigator, positioned on the document element, to a caller-supplied loader. SaveXml hands an
 * XmlWriter over the stream to a caller-supplied saver. MpsTable follows the same version-byte
 * pattern with its own type ID.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using DataManager;

namespace ProjectSys
{
    public class MpsRecord : DataRecord
    {
        /// <summary> The current version of MpsRecord read/write logic. </summary>
        private const byte _currentVersion = 1;

        public MpsRecord()
            : base()
        {
        }

        public MpsRecord(string name)
            : base(name)
        {
        }

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            if (srcRecord is MpsRecord == false)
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

            // The version byte is read only to move the reader past it.
            byte version = reader.ReadByte();

            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (base.WriteData(writer) == false)
            {
                return false;
            }

            writer.Write(_currentVersion);
            return true;
        }

        public string GetRefPath()
        {
            // e.g. RecordID 42 gives \R42.
            return @"\R" + this.RecordID.ToString();
        }

        /// <summary>
        /// Returns false for a null loader or a missing stream; otherwise it returns true once the
        /// stream load has run.
        /// </summary>
        protected bool LoadXmlStream(int streamIdx, XmlLoad loader)
        {
            if (loader == null)
            {
                return false;
            }

            AltStream stream = this.GetAltStream(streamIdx);
            if (stream == null)
            {
                return false;
            }

            stream.Load(delegate(BinaryReader reader, object tag) { return LoadXml(reader.BaseStream, loader); });
            return true;
        }

        protected bool SaveXmlStream(int streamIdx, XmlSave saver)
        {
            return base.SaveSpecificAltStream(streamIdx, delegate(BinaryWriter writer, object tag) { return SaveXml(writer.BaseStream, saver); });
        }

        public delegate bool XmlLoad(XPathNavigator node);
        public static bool LoadXml(Stream stream, XmlLoad loader)
        {
            // A null stream, or one already at its end, counts as holding no data.
            if (stream == null || stream.Position >= stream.Length)
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(stream);
            }
            catch
            {
                // Any parse error is reported as false.
                return false;
            }

            XPathNavigator navigator = doc.CreateNavigator();
            // Moves from the root node to the document element, which is where loaders start.
            navigator.MoveToFirstChild();

            return loader(navigator);
        }

        public delegate bool XmlSave(XmlWriter writer);
        public static bool SaveXml(Stream stream, XmlSave saver)
        {
            if (stream == null)
            {
                return false;
            }

            try
            {
                // The writer is disposed before the method returns, which flushes its output to
                // the stream. The saver's own return value is not used, so success means only that
                // no exception was thrown.
                using (XmlWriter writer = XmlHelper.CreateWriter(stream))
                {
                    saver(writer);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    public class MpsTable : MpsRecord
    {
        /// <summary> The current version of MpsContent read/write logic. </summary>
        private const byte _currentVersion = 1;

        #region public properties

        public override int ObjectTypeID
        {
            get { return (int)MpsObjectType.Table; }
        }
        #endregion

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            if (srcRecord is MpsTable == false)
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

            // Reads MpsTable's own version byte, which follows MpsRecord's byte.
            byte version = reader.ReadByte();

            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (base.WriteData(writer) == false)
            {
                return false;
            }

            writer.Write(_currentVersion);
            return true;
        }
    }
}
