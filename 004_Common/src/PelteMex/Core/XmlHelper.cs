using System.IO;
using System.Xml;
using System.Xml.XPath;

using Common.Base.DataTypes;

namespace PelteMex.Core
{
    public class XmlHelper
    {
        public const string XmlAttr_Value = "value";

        /// <summary>
        /// Creates writer settings that make the XML look original
        /// </summary>
        public static XmlWriterSettings CreateWriterSettings()
        {
            // Indentation is two spaces with CRLF line endings. CloseOutput is false, so disposing
            // the writer leaves a passed-in stream open for the caller.
            return new XmlWriterSettings() { Indent = true, IndentChars = "  ", CloseOutput = false, NewLineChars = "\r\n" };
        }

        /// <summary>
        /// Creates XML writer according to stream
        /// </summary>
        public static XmlWriter CreateWriter(Stream stream)
        {
            return XmlWriter.Create(stream, CreateWriterSettings());
        }

        /// <summary>
        /// Creates XML writer according to file name
        /// </summary>
        public static XmlWriter CreateWriter(string fileName)
        {
            // The existing file is deleted before the writer creates it.
            if (File.Exists(fileName)) File.Delete(fileName);
            return XmlWriter.Create(fileName, CreateWriterSettings());
        }

        /// <summary>
        /// Writes element with the specified chain of attributes in the form of name/value pairs
        /// </summary>
        /// <param name="attrParams">Name/value pairs of attributes</param>
        public static void WriteElement(XmlWriter writer, string elementName, params string[] attrParams)
        {
            WriteElement(writer, elementName, null, true, attrParams);
        }

        /// <summary>
        /// Writes element with the specified chain of attributes in the form of name/value pairs
        /// </summary>
        /// <param name="elementValue">
        /// If element is null it is not printed
        /// If it is empty string then empty element is printed
        /// </param>
        /// <param name="attrParams">Name/value pairs of attributes</param>
        public static void WriteElement(XmlWriter writer, string elementName, string elementValue, params string[] attrParams)
        {
            WriteElement(writer, elementName, elementValue, true, attrParams);
        }

        /// <summary>
        /// Writes element with the specified chain of attributes in the form of name/value pairs
        /// </summary>
        /// <param name="attrParams">Name/value pairs of attributes</param>
        public static void WriteStartElement(XmlWriter writer, string elementName, params string[] attrParams)
        {
            WriteElement(writer, elementName, null, false, attrParams);
        }

        /// <summary>
        /// Writes element with the specified chain of attributes in the form of name/value pairs
        /// </summary>
        /// <param name="elementValue">
        /// If element is null it is not printed
        /// If it is empty string then empty element is printed
        /// </param>
        /// <param name="writeEnd">
        /// If true writes end tag after the value/attributes.
        /// If false doesn't write end element
        /// </param>
        /// <param name="attrParams">Name/value pairs of attributes</param>
        private static void WriteElement(XmlWriter writer, string elementName, string elementValue, bool writeEnd, params string[] attrParams)
        {
            if (writer == null || string.IsNullOrEmpty(elementName)) return;

            writer.WriteStartElement(elementName);
            int cnt = ((attrParams == null) ? 0 : attrParams.Length);
            // A trailing name with no value is dropped, so attribute pairs never go out of step.
            if (cnt % 2 > 0) cnt--; // make sure it's divided by 2
            for (int i = 0; i < cnt; i += 2)
                writer.WriteAttributeString(attrParams[i], attrParams[i + 1]);

            // empty element is written if value is empty
            if (elementValue != null) writer.WriteString(elementValue);

            if (writeEnd) writer.WriteEndElement();
        }

        /// <summary>
        /// Writes element with the specified value the attribute specified below
        /// The main reason for this to exist is that we don't want stuff like spaces to be wiped during serialization (it happens even if we use CData)
        /// Yet writing value attribute also allows for quicker parsing in XPathNavigator
        /// </summary>
        public static void WriteValue(XmlWriter writer, string elementName, string valString)
        {
            // An empty or null value writes no element at all. Readers must treat a missing
            // element as the default.
            if (writer == null || string.IsNullOrEmpty(valString)) return;

            writer.WriteStartElement(elementName);
            writer.WriteAttributeString(XmlHelper.XmlAttr_Value, valString);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes element with the specified value using the cdata section
        /// </summary>
        public static void WriteCData(System.Xml.XmlWriter writer, string elementName, string valString)
        {
            if (writer == null || string.IsNullOrEmpty(valString)) return;

            writer.WriteStartElement(elementName);
            writer.WriteCData(valString);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads element with fromaerly stored cdata
        /// </summary>
        public static string ReadCData(System.Xml.XPath.XPathNavigator node, string dfltVal)
        {
            node = node.CreateNavigator();
            // Only the first child is read, and it must be a text node; otherwise dfltVal is
            // returned. CData content comes back as a Text node when read through an
            // XPathNavigator.
            if (node.MoveToFirstChild() && node.NodeType == XPathNodeType.Text)
                return node.Value;
            else
                return dfltVal;
        }

        /// <summary>Get compressed file stream. If the given file starts with a UTF-8 byte order mark followed by
        /// an XML declaration (i.e. it is plain XML), returns null.</summary>
        public static FileStream GetCompressedFileStream(string fileName)
        {
            bool isCompressed = false;

            FileStream fileStream = null;
            try
            {
                // These bytes are a UTF-8 byte order mark followed by "<?xml". A file that starts
                // differently is treated as compressed.
                byte[] gzipSignature = { 0xef, 0xbb, 0xbf, 0x3c, 0x3f, 0x78, 0x6d, 0x6c };
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                // Check the first bytes and see if they differ from a plain XML file header
                if (fileStream.Length > gzipSignature.Length)
                {
                    byte[] firstBytes = new byte[gzipSignature.Length];
                    if (fileStream.Read(firstBytes, 0, firstBytes.Length) == firstBytes.Length)
                    {
                        fileStream.Seek(0, SeekOrigin.Begin); // We're still passing the uncompressed stream
                        for (int if1 = 0; if1 < firstBytes.Length; if1++)
                        {
                            if (firstBytes[if1] != gzipSignature[if1])
                            {
                                isCompressed = true;
                                break;
                            }
                        }
                    }
                }
                // Ownership of the open stream passes to the caller, who must close it. Every
                // other path closes it in finally.
                if (isCompressed) return fileStream;
            }
            catch { } // Ignore errors, we'll just attempt to load the file in the normal (uncompressed) way...
            finally
            {
                if (!isCompressed && fileStream != null) fileStream.Close();
            }
            return null;
        }

    }
}
