/*
 * A string-to-string property dictionary that saves and loads itself in two forms. The binary form
 * is a version byte, a 16-bit count and then name/value string pairs. The XML form is a properties
 * element whose prop children carry name and value attributes. Each Load clears the existing
 * entries first, and Clone copies every pair into a new list.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System;
using System.Collections.Generic;

namespace ProjectSys
{
    public class PropertyList : Dictionary<string, string>, ICloneable
    {
        public const string XmlNode_PropertyGroup = "properties";
        private const string XmlNode_Property = "prop";
        private const string XmlAttr_Version = "version";
        private const string XmlAttr_Name = "name";
        private const string XmlAttr_Value = "value";
        private const byte _currentVersion = 1;

        public PropertyList()
        {
        }

        public PropertyList(BinaryReader reader)
        {
            Load(reader);
        }

        public void Load(BinaryReader reader)
        {
            Clear();

            // The version byte is read and discarded, so every version is parsed the same way.
            _ = reader.ReadByte();

            // The count is a signed 16-bit value, matching the cast in Save. A negative count
            // skips the loop and leaves the list empty.
            int count = reader.ReadInt16();

            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();

                if (name == null)
                {
                    break;
                }

                string value = reader.ReadString();

                if (value == null)
                {
                    break;
                }

                // Add throws ArgumentException on a duplicate name. That ends the load, and the
                // entries read so far stay in the list.
                Add(name, value);
            }
        }

        public void Load(XPathNavigator node)
        {
            Clear();

            XPathNodeIterator childIter = node.SelectChildren(XPathNodeType.Element);

            while (childIter.MoveNext())
            {
                // Only prop elements are read, and other children are skipped. A missing name or
                // value attribute reads as an empty string.
                if(string.Equals(childIter.Current.Name, PropertyList.XmlNode_Property, StringComparison.Ordinal))
                {
                    Add(childIter.Current.GetAttribute(PropertyList.XmlAttr_Name, ""),
                        childIter.Current.GetAttribute(PropertyList.XmlAttr_Value, ""));
                }
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(_currentVersion);
            writer.Write((short)Count);

            foreach (KeyValuePair<string, string> pair in this)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_PropertyGroup);
            // The version is written as decimal text, so it appears as "1".
            writer.WriteAttributeString(PropertyList.XmlAttr_Version, PropertyList._currentVersion.ToString());

            foreach (KeyValuePair<string, string> pair in this)
            {
                writer.WriteStartElement(XmlNode_Property);
                writer.WriteAttributeString(PropertyList.XmlAttr_Name, pair.Key);
                writer.WriteAttributeString(PropertyList.XmlAttr_Value, pair.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #region ICloneable Members

        public PropertyList Clone()
        {
            var clone = new PropertyList();

            foreach (var pair in this)
            {
                // Strings are immutable, so copying the pairs makes the clone independent of this
                // list.
                clone.Add(pair.Key, pair.Value);
			}

			return clone;
		}

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
