/*
 * Reads and writes a script snippet as XML: a snippet element with name and desc attributes and a
 * script child holding the script text. Load fills the fields from a node, and Save writes the
 * same element and attribute names.
 */
using System;
using System.Xml.XPath;

namespace PelteMex.AseActions
{
	public class AseSnippet
	{
		public const string XmlNode_Snippet = "snippet";
		public const string XmlAttr_Name = "name";
		public const string XmlAttr_Description = "desc";

		public const string XmlNode_Script = "script";

		public string Name;
		public string Description;

		public string Script;	

		public AseSnippet()
		{
		}

		public AseSnippet(IXPathNavigable node)
		{
			Load(node);
		}

		public AseSnippet(string name, string description, string script)
		{
			Name = name;
			Description = description;
			Script = script;
		}

		public void Load(IXPathNavigable node)
		{
			XPathNavigator itemNode = node.CreateNavigator();
			// GetAttribute returns an empty string for a missing attribute, so Name and
			// Description are never null after Load.
			Name = itemNode.GetAttribute(AseSnippet.XmlAttr_Name, string.Empty);
			Description = itemNode.GetAttribute(AseSnippet.XmlAttr_Description, string.Empty);

			XPathNodeIterator childIterator = itemNode.SelectChildren(XPathNodeType.Element);
			while (childIterator.MoveNext())
			{
				XPathNavigator childNode = childIterator.Current;
				// Child names are matched without regard to case; if there are several script
				// children, the last one that has text wins.
				if (string.Equals(childNode.Name, XmlNode_Script, StringComparison.OrdinalIgnoreCase))
				{
					// Script is set only when the element's first child is a text node; an empty
					// script element leaves the earlier value in place.
					if (childNode.MoveToFirstChild() && childNode.NodeType == XPathNodeType.Text)
					{
						Script = childNode.Value;
					}
				}
			}
		}

		public void Save(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement(AseSnippet.XmlNode_Snippet);
			writer.WriteAttributeString(AseSnippet.XmlAttr_Name, Name);
			writer.WriteAttributeString(AseSnippet.XmlAttr_Description, Description);
			writer.WriteStartElement(AseSnippet.XmlNode_Script);

			//<![CDATA[
			writer.WriteCData(Script);
			//]]>

			writer.WriteEndElement();
			writer.WriteEndElement();

		}

	}
}
