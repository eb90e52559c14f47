/*
 * Keeps a named, ordered list of enumeration values, each paired with optional display text, and
 * reads and writes it as an XML enum element. Every value that enters the list through SetList,
 * Load or either Add overload passes through Validate, which removes double quotes and turns empty
 * results into null. Save writes a count attribute and one CDATA item element per entry, and Load
 * reads those item elements back in order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AseEnumLocalizedValuePair
    {
        private string _mLocalizedText = string.Empty;
        public string ValueText { get; set; }

        public string LocalizedText
        {
            get
            {
                // An empty or null display text falls back to the raw value, so a pair built with
                // only a value still shows that value.
                if(!string.IsNullOrEmpty(_mLocalizedText))
                    return _mLocalizedText;

                return ValueText;
            }
            set { _mLocalizedText = value; }
        }

        public AseEnumLocalizedValuePair(string valueText, string localizedText)
        {
            ValueText = valueText;
            LocalizedText = localizedText;
        }
    }
    public class AseEnum : List<AseEnumLocalizedValuePair>
    {
        public const string XmlNode_Root = "enum";
        public const string XmlNode_Item = "item";

        public const string XmlAttr_Name = "name";
        public const string XmlAttr_Count = "count";
        public const string XmlAttr_LocalizedItem = "localizedItemText";

        // Locals
        public string Name;


        //=------------------------------------------------------------------------=
        public AseEnum()
        {
        }

        public AseEnum(string name, List<AseEnumLocalizedValuePair> itemList)
        {
            Name = name;
            SetList(itemList);
        }

        public void SetList(List<AseEnumLocalizedValuePair> itemList)
        {
            // The old contents are always cleared first, so passing a null list leaves the enum
            // empty rather than unchanged.
            Clear();

            if (itemList == null)
                return;

            foreach (AseEnumLocalizedValuePair val in itemList)
                Add(val);
        }
        public void Add(AseEnumLocalizedValuePair item)
        {
            // The cleaned value is written back into the caller's item before the check, so an
            // item that is rejected is left with a null ValueText.
            item.ValueText = Validate(item.ValueText);
            if (string.IsNullOrEmpty(item.ValueText))
                return; // not allowed

            base.Add(item);
        }
        public void Add(string valueText, string localizedText)
        {
            Add(new AseEnumLocalizedValuePair(valueText, localizedText));
        }
        public bool Load(System.Xml.XPath.XPathNavigator node)
        {
            // The name is read and the list cleared before any item is read, so a node without
            // items yields an empty, renamed enum.
            Name = node.GetAttribute(XmlAttr_Name, string.Empty);
            Clear();

            System.Xml.XPath.XPathNodeIterator subNodes = node.SelectChildren(System.Xml.XPath.XPathNodeType.Element);
            while (subNodes.MoveNext())
            {
                System.Xml.XPath.XPathNavigator subNode = subNodes.Current;
                // Only children named item, in any letter case, become values; other child
                // elements are skipped.
                if (!string.Equals(subNode.Name, XmlNode_Item, System.StringComparison.OrdinalIgnoreCase))
                    continue;

                string val = XmlHelper.ReadCData(subNode, string.Empty);
                string localizedItemText = subNode.GetAttribute(XmlAttr_LocalizedItem, subNode.NamespaceURI);
                if (!string.IsNullOrEmpty(val))
                    Add(val, localizedItemText);
            }
            return true;
        }

        public void Save(XmlWriter writer)
        {
            XmlHelper.WriteStartElement(writer, XmlNode_Root, XmlAttr_Name, Name, XmlAttr_Count, Count.ToString());

            foreach (AseEnumLocalizedValuePair val in this)
            {
                // Because the LocalizedText getter falls back to the value, an item with no
                // display text is saved with its own value as the localizedItemText attribute.
                XmlHelper.WriteStartElement(writer, XmlNode_Item, XmlAttr_LocalizedItem, val.LocalizedText);
                writer.WriteCData(val.ValueText);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #region Helper

        public string Validate(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            // Turn quoted strings into regular strings
            if (str.Contains('"'))
            {
                // Example: "Red" in quotes splits into one piece and becomes Red; a"b"c becomes
                // abc; a string made only of quotes leaves no pieces and returns null.
                string[] split = str.Split(new[] { '"' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (split == null || split.Length == 0)
                    return null; // what were they doing?

                str = string.Join("", split); // concatenate any items between quotes (if user had forgot a " or something, together, the strings will still join)
            }

            return str;
        }
        #endregion
    }
}
