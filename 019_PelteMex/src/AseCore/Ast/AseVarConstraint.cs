/*
 * Holds a constraint on a variable's value, made of a constraint type, a whole-number min and max
 * range, and an enum name, and copies it or round-trips it through a cnst XML element. Load leaves
 * any field whose child element is absent at its prior value, and then adjusts the range so
 * MaxValue ends above MinValue.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;


namespace PelteMex.AseCore.Ast
{
    //=------------------------------------------------------------------------=
    public class AseVarConstraint
    {
        public const string XmlNode_Root = "cnst";
        public const string XmlNode_MinValue = "min";
        public const string XmlNode_MaxValue = "max";
        public const string XmlNode_EnumName = "enum";

        public const string XmlAttr_Type = "type";

        // Locals
        public AseVarConstraintType Type;
        public string EnumName;
        /// <summary>
        /// These defaults give a range of 1 to 100 until Copy or Load replaces them.
        /// </summary>
        public int MinValue = DFLT_MIN_VALUE;
        public int MaxValue = DFLT_MAX_VALUE;


        public const int DFLT_MIN_VALUE = 1;
        public const int DFLT_MAX_VALUE = 100;

              
        //=------------------------------------------------------------------------=
        public AseVarConstraint()
        {
        }

        public AseVarConstraint(AseVarConstraint like)
        {
            // A null source leaves the range at 1 to 100 and the enum name unset.
            Copy(like);
        }

        public void Copy(AseVarConstraint like)
        {
            // Copying from null is ignored, keeping every current field.
            if (like == null)
                return;

            Type = like.Type;
            EnumName = like.EnumName;
            MinValue = like.MinValue;
            MaxValue = like.MaxValue;
        }

        public bool Load(XPathNavigator node)
        {
            // None is passed as the fallback type for the type attribute.
            Type = (AseVarConstraintType)TextConverter.Enum(typeof(AseVarConstraintType), node.GetAttribute(XmlAttr_Type, string.Empty), AseVarConstraintType.None);

            // Process the sub-nodes
            XPathNodeIterator subNodes = node.SelectChildren(XPathNodeType.Element);
            while (subNodes.MoveNext())
            {
                XPathNavigator subNode = subNodes.Current;
                string subName = subNode.Name;
                // Child names match in any letter case, and each child reads its value attribute;
                // min and max pass their matching defaults as the fallback.
                if (string.Equals(subName, XmlNode_MinValue, StringComparison.OrdinalIgnoreCase))
                    MinValue = TextConverter.Int(subNode.GetAttribute("value", string.Empty), DFLT_MIN_VALUE);
                else if (string.Equals(subName, XmlNode_MaxValue, StringComparison.OrdinalIgnoreCase))
                    MaxValue = TextConverter.Int(subNode.GetAttribute("value", string.Empty), DFLT_MAX_VALUE);
                else if (string.Equals(subName, XmlNode_EnumName, StringComparison.OrdinalIgnoreCase))
                    EnumName = subNode.GetAttribute("value", string.Empty);
            }

            // Make sure we always end up with a valid range
            // since Random uses this as a requirement;
            // normally this wil only be wrong for enums so they
            // maybe prefer a different default range, or always
            // default to the first 2 enums or something, but
            // ultimately do not want this function failing if
            // MaxValue is greater than MinValue anyway
            if (MaxValue <= MinValue)
                MaxValue = MinValue + 1;

            // By this point a range such as min 5, max 3 has become min 5, max 6, and equal bounds
            // 7 and 7 become 7 and 8.
            return true;
        }

        public void Save(XmlWriter writer)
        {
            // Writes the type as an attribute and min, max and enum as child elements, under the
            // same names Load looks for.
            XmlHelper.WriteStartElement(writer, XmlNode_Root, XmlAttr_Type, Type.ToString());
            XmlHelper.WriteValue(writer, XmlNode_MinValue, MinValue.ToString());
            XmlHelper.WriteValue(writer, XmlNode_MaxValue, MaxValue.ToString());
            XmlHelper.WriteValue(writer, XmlNode_EnumName, EnumName);
            writer.WriteEndElement();
        }
    }
    //=========================================================================---
}
