/*
 * Wraps an atom's saved form in an "atomClosed" element that carries a version attribute. Save
 * writes this wrapper around the base atom's output. Load scans the wrapper's child elements for
 * the base atom's element name and hands each match to the base loader.
 */
using System;
using System.Xml.XPath;
using System.Xml;

namespace PelteMex.Atom
{
    public abstract class AtomClosed : Atom
    {
        static public string XmlNode_Object = "atomClosed";
        public override string XmlNode_ObjectProp
        {
            get { return XmlNode_Object; }
        }

        private readonly string _currentVersion = "1.0";

        public AtomClosed(MainWindow mainWindow)
            : base(mainWindow)
        {
        }

        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
            while (iter.MoveNext())
            {
                // base.XmlNode_ObjectProp is a non-virtual call to the parent's getter, so it
                // yields the parent's element name rather than the "atomClosed" this override
                // returns.
                if (string.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
                {
                    base.Load(iter.Current, bDisplay);
                }
            }
            // Returns true whether or not a matching child was found, and ignores whatever
            // base.Load reports.
            return true;
        }

        public override void Save(XmlWriter outputWriter)
        {
            outputWriter.WriteStartElement(XmlNode_Object);
            outputWriter.WriteAttributeString("version", _currentVersion);
            base.Save(outputWriter);
            outputWriter.WriteEndElement();
        }
    }
}
