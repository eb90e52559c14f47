/*
 * Wraps a System.Xml node so script actions can build, query and edit XML. Static factories either
 * parse a string into a new document or create a fresh detached element; instance actions then
 * read and write the element's name, attributes, text and children. Nearly every instance action
 * first calls ValidateIsElement, so a wrapper with no node, or with a non-element node, logs
 * through EngineFuncs.DbPrint and returns null, an empty result or nothing. XPath lookups go
 * through SelectSingleNode or SelectMultipleNodes, which compile each query text once into a
 * static cache shared by all instances and bind optional parameters on each call. Nodes taken from
 * another wrapper are copied by GetInsertNode before insertion, so the source tree is left as it
 * was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using PelteMex.AseActionCommon;
using PelteMex.Core;
using PelteMex.AseCore.Ast;
using Microsoft.Extensions.Logging;

namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// Script-visible XML type. Its only state is the wrapped _node, and most actions require that
    /// node to be an XmlElement.
    /// </summary>
    [ActionAttr(null, "XmlNodeClass_this_DescriptionKey", ActionCategory.Xml)]
    public class AseXmlNode : AseType
    {
        #region Private Fields

        /// <summary>
        /// Compiled XPath expressions keyed by the exact query text, created with a capacity of 100
        /// and shared by every instance. Because the cached expressions are shared, any per-call
        /// parameter binding must be done on a clone (see SelectSingleNode).
        /// </summary>
        private static LruCache<string, XPathExpression> _cachedExpressions = new LruCache<string, XPathExpression>(100);

        private class XmlNodeSortItem
        {
            public AseXmlNode _node;        // node to sort on
            public string _value;           // string value of node
        }

        #endregion


        #region Public Fields

        /// <summary>
        /// The wrapped node. It is null for a default-constructed wrapper or after XmlDelete with
        /// DeleteNode. XmlInsert with ReplaceNode may reassign it to a copied node.
        /// </summary>
        public XmlNode _node;

        #endregion


        #region Constructors

        /// <summary>
        /// Leaves _node null. Clone uses this for an empty wrapper, and every validated action on
        /// such a wrapper fails and logs.
        /// </summary>
        public AseXmlNode()
        {
        }

        public AseXmlNode(XmlNode xmlNode)
        {
            // Fails fast here so a wrapper built through this constructor always starts with a
            // node.
            if (xmlNode == null)
            {
                throw new ArgumentNullException(nameof(xmlNode), "xmlNode cannot be null");
            }

            _node = xmlNode;
        }

        #endregion

        #region Overrides


        /// <summary>
        /// Lets a wrapper be passed wherever an XmlNode is expected. XmlAddChild relies on this
        /// conversion when it calls AppendChild with an AseXmlNode.
        /// </summary>
        [ActionAttr(true)]
        public static implicit operator XmlNode(AseXmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return null;
            }

            // return the wrapped xml node
            return xmlNode._node;
        }


        [ActionAttr(true)]
        public override string ToString()
        {
            // OuterXml includes the element's own tag, its attributes and all descendants, not
            // just its content.
            return _node == null ? null : _node.OuterXml;
        }

        [ActionAttr(true)]
        public override AseType Clone()
        {
            // XmlNode.Clone is a deep copy. The copy stays in the same owner document but has no
            // parent until it is inserted somewhere.
            if (_node == null)
            {
                return new AseXmlNode();
            }

            return new AseXmlNode(_node.Clone());
        }

        [ActionAttr(true)]
        public override bool Load(XPathNavigator node, string valStr)
        {
            // The navigator argument is not used; the whole value comes from valStr. Passing a
            // null context means a parse error is still reported through CreateNode's DbPrint
            // call.
            _node = CreateNode(null, valStr);
            return (_node != null);
        }

        [ActionAttr(true)]
        public override bool Save(XmlWriter writer, out string valStr, ref string className)
        {
            // Serializes to valStr instead of the writer. An empty wrapper yields null, which
            // makes Save report false.
            valStr = ToString();
            return (valStr != null);
        }

        #endregion


        #region Constructors and static factories

        [ActionAttr("NewXmlNode1_DescriptionKey")]
        public static AseXmlNode NewXmlNode(
            AseContext context,
            [ActionParam("NewXmlNode_param_nodeName")] string nodeName
            )
        {
            // Convenience overloads forward to the three-argument form, with null meaning "no
            // attributes" and "no text".
            return NewXmlNode(context, nodeName, null, null);
        }

        [ActionAttr("NewXmlNode2_DescriptionKey")]
        public static AseXmlNode NewXmlNode(
            AseContext context,
            [ActionParam("NewXmlNode_param_nodeName")] string nodeName,
            [ActionParam("NewXmlNode_param_attrList")] AseListVar attrList
            )
        {
            return NewXmlNode(context, nodeName, attrList, null);
        }

        [ActionAttr("NewXmlNode3_DescriptionKey")]
        public static AseXmlNode NewXmlNode(
            AseContext context,
            [ActionParam("NewXmlNode_param_nodeName")] string nodeName,
            [ActionParam("NewXmlNode_param_attrList")] AseListVar attrList,
            [ActionParam("NewXmlNode_param_nodeValue")] string nodeValue
            )
        {
            // validate the name is valid (no spaces, no leading numbers, etc...)
            if (!IsNameValid(nodeName))
            {
                EngineFuncs.DbPrint(context, $"Error: invalid node name '{nodeName}'");
                return null;
            }

            // Each call creates its own XmlDocument. The element is created by that document but
            // never appended to it, so it stays detached, and XmlGetParent on it returns null.
            // Children added later through XmlAddChild use this same OwnerDocument.
            XmlDocument doc = new XmlDocument();
            XmlElement xmlElement = doc.CreateElement(nodeName);
            // A null or empty value adds no text node at all, so XmlGetValue on the new element
            // returns null rather than "".
            if (!string.IsNullOrEmpty(nodeValue))
            {
                xmlElement.InnerText = nodeValue;
            }

            AseXmlNode newNode = new AseXmlNode(xmlElement);
            // attrList is read as alternating name/value entries (see XmlSetAttributes). An
            // invalid name in it is logged and skipped without stopping element creation.
            if (attrList != null)
            {
                newNode.XmlSetAttributes(context, attrList);
            }

            return newNode;
        }

        [ActionAttr("XmlNodeFromString_DescriptionKey")]
        public static AseXmlNode XmlNodeFromString(
            AseContext context,
            [ActionParam("XmlNodeFromString_param_xmlString")] string xmlString
            )
        {
            // CreateNode has already logged the reason for a null result. The returned element
            // belongs to a new document of its own, as its root.
            XmlNode node = CreateNode(context, xmlString);
            if (node == null)
            {
                return null;
            }

            return new AseXmlNode(node);
        }

        [ActionAttr("XmlEscapeText_DescriptionKey")]
        public static string XmlEscapeText(
            [ActionParam("XmlEscapeText_param_textToEscape")] string textToEscape
            )
        {
            // Null and "" are returned unchanged. Otherwise SecurityElement.Escape replaces &, <,
            // >, " and ' with their XML entities, for example a<b becomes a&lt;b.
            return EscapeText(textToEscape);
        }

        #endregion


        #region Actions for manipulating xml nodes

        [ActionAttr("XmlGetName_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public string XmlGetName(
            AseContext context
            )
        {
            // Name is the qualified name and keeps any prefix, such as ns:item.
            return !ValidateIsElement(context) ? null : _node.Name;
        }

        [ActionAttr("XmlGetParent_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlGetParent(
            AseContext context
            )
        {
            // For a document's root element the parent is the XmlDocument node itself. That node
            // is wrapped and returned, but later element actions on it fail validation because its
            // type is Document, not Element.
            return !ValidateIsElement(context) || _node.ParentNode == null
                ? null
                : new AseXmlNode(_node.ParentNode);
        }

        [ActionAttr("XmlGetChildren_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseListVar XmlGetChildren(
            AseContext context
            )
        {
            // The list is returned even when validation fails, so callers always get a list,
            // possibly empty.
            AseListVar childList = new AseListVar();
            if (ValidateIsElement(context))
            {
                int childCount = 0;
                foreach (XmlNode child in _node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        // Only element children are kept; text, comments and processing
                        // instructions are skipped. List positions are 1-based and stay
                        // contiguous, so <a>x<b/><c/></a> yields b at 1 and c at 2.
                        childList.SetElement(childCount + 1, new AseXmlNode(child));
                        childCount++;
                    }
                }
            }

            return childList;
        }

        [ActionAttr(ActionFlags.LH, "XmlAddChild1_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlAddChild(
            AseContext context,
            [ActionParam("XmlAddChild_param_nodeName")] string nodeName
            )
        {
            // Forwarders supply null for attributes and value; all checks happen in the
            // four-argument overload.
            return XmlAddChild(context, nodeName, null, null);
        }
        [ActionAttr(ActionFlags.LH, "XmlAddChild2_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlAddChild(
            AseContext context,
            [ActionParam("XmlAddChild_param_nodeName")] string nodeName,
            [ActionParam("XmlAddChild_param_attrList")] AseListVar attrList
            )
        {
            return XmlAddChild(context, nodeName, attrList, null);
        }

        [ActionAttr(ActionFlags.LH, "XmlAddChild3_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlAddChild(
            AseContext context,
            [ActionParam("XmlAddChild_param_nodeName")] string nodeName,
            [ActionParam("XmlAddChild_param_attrList")] AseListVar attrList,
            [ActionParam("XmlAddChild_param_nodeValue")] string nodeValue
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            // validate the name is valid (no spaces, no leading numbers, etc...)
            if (!IsNameValid(nodeName))
            {
                EngineFuncs.DbPrint(context, $"Error: invalid node name '{nodeName}'");
                return null;
            }

            // The element must be created by the parent's own document; AppendChild throws for a
            // node from a different document.
            XmlElement xmlElement = _node.OwnerDocument.CreateElement(nodeName);
            if (!string.IsNullOrEmpty(nodeValue))
            {
                xmlElement.InnerText = nodeValue;
            }

            AseXmlNode newNode = new AseXmlNode(xmlElement);
            if (attrList != null)
            {
                newNode.XmlSetAttributes(context, attrList);
            }

            // The implicit conversion unwraps newNode here. The returned wrapper refers to the
            // live node now in the tree, so edits through it change this element's subtree.
            _node.AppendChild(newNode);
            return newNode;
        }

        [ActionAttr(ActionFlags.LH, "XmlAddChild_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlAddChildNode(
            AseContext context,
            [ActionParam("XmlAddChild_param_childNode")] AseXmlNode childNode
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            // GetInsertNode returns a deep copy, so the caller's childNode is not moved. The
            // returned wrapper refers to the copy that was appended, not to childNode.
            XmlNode xmlNode = GetInsertNode(context, childNode);
            if (xmlNode != null)
            {
                _node.AppendChild(xmlNode);
                return new AseXmlNode(xmlNode);
            }

            return null;
        }

        [ActionAttr("XmlDeleteChild_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlDeleteChild(
            AseContext context,
            [ActionParam("XmlDeleteChild_param_nodeName")] string nodeName
            )
        {
            if (!ValidateIsElement(context))
            {
                return;
            }

            // The match is on the element name without regard to case. Only the first matching
            // child is removed, so with two <item> children one remains.
            foreach (XmlNode child in _node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    if (string.Equals(nodeName, child.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Leaving the loop right after removal keeps the enumeration from
                        // continuing over a collection that has just been modified.
                        _node.RemoveChild(child);
                        break;
                    }
                }
            }
        }
        [ActionAttr("XmlGetAttribute_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public string XmlGetAttribute(
            AseContext context,
            [ActionParam("XmlGetAttribute_param_attributeName")] string attributeName
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            // Lookup ignores case, so XmlGetAttribute("ID") finds an attribute written as id. Both
            // a missing attribute and a failed validation give null.
            XmlAttribute attribute = GetAttribute(context, attributeName);

            return attribute != null ? attribute.Value : null;
        }

        [ActionAttr("XmlGetAttributes_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseTableVar XmlGetAttributes(
            AseContext context
            )
        {
            // The name/value columns are added before validation, so callers get the same table
            // shape even when there are no rows.
            AseTableVar attrTable = new AseTableVar();
            attrTable.AddColumn("name");
            attrTable.AddColumn("value");

            if (!ValidateIsElement(context))
            {
                return attrTable;
            }

            string[] row = new string[2];
            // One row is added per attribute, in document order, with the name in column 0 and the
            // value in column 1.
            foreach (XmlAttribute attr in _node.Attributes)
            {
                row[0] = attr.Name;
                row[1] = attr.Value;
                attrTable.AddRow(null, row);
            }

            return attrTable;
        }

        [ActionAttr("XmlSetAttribute_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlSetAttribute(
            AseContext context,
            [ActionParam("XmlSetAttribute_param_attributeName")] string attributeName,
            [ActionParam("XmlSetAttribute_param_attributeValue")] string attributeValue
            )
        {
            if (!ValidateIsElement(context))
            {
                return;
            }

            // Without this check an empty name would reach CreateAttribute, so the error is
            // reported early with a clearer message.
            if (string.IsNullOrEmpty(attributeName))
            {
                EngineFuncs.DbPrint(context, $"XmlSetAttribute() Error: attributeName is null or empty string");
                return;
            }

            try
            {
                // see if attribute already exists
                XmlAttribute attribute = GetAttribute(context, attributeName);

                // don't need to set anything if value is null and attribute doesn't exist
                if (attributeValue == null)
                {
                    // if attribute does exist, remove it and we're done
                    if (attribute != null)
                    {
                        // A null value means "remove". If the attribute is already absent, nothing
                        // happens.
                        _node.Attributes.Remove(attribute);
                    }
                }
                else
                {
                    // create attribute if it doesn't exist
                    if (attribute == null)
                    {
                        // NOTE: we must validate the attribute name to be sure characters aren't used that are not allowed
                        if (!IsNameValid(attributeName))
                        {
                            // The name is checked only when a new attribute is created. Updating
                            // an attribute that already exists, found case-insensitively, skips
                            // the check and keeps the attribute's original casing.
                            EngineFuncs.DbPrint(context, $"Error: invalid attribute name '{attributeName}'");
                            return;
                        }

                        // Created by the owner document, as XmlAttributeCollection.Append requires
                        // for an attribute of this element.
                        attribute = _node.OwnerDocument.CreateAttribute(attributeName);

                        // set the value and then add the attribute
                        attribute.Value = attributeValue;
                        // The value is set before Append, so the attribute never exists in the
                        // tree without a value.
                        _node.Attributes.Append(attribute);
                    }
                    else
                    {
                        attribute.Value = attributeValue;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the XML API is logged with the name and value and then
                // swallowed; the element may keep its earlier state.
                EngineFuncs.DbPrint(context, $"XmlSetAttribute() Error: attributeName='{attributeName}', attributeValue='{attributeValue}' : Reason: {e.Message}");
            }
        }


        [ActionAttr("XmlSetAttributes_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlSetAttributes(
            AseContext context,
            [ActionParam("XmlSetAttributes_param_attrList")] AseListVar attrList
            )
        {
            // A null list is treated as "nothing to set" and does not log, unlike a failed
            // validation.
            if (!ValidateIsElement(context) || attrList == null)
            {
                return;
            }

            string[] pair = new string[2];
            int keyVal = 0;

            // The list is 1-based and read in pairs. Odd positions are names and even positions
            // are values, so [id, 7, class, x] calls XmlSetAttribute(id, "7") and then (class,
            // "x"). A trailing unpaired name is never applied.
            for (int n = 1; n <= attrList.Count; n++)
            {
                object val = attrList.GetElement(n);  // on error, returns null
                // A null element becomes a null value, which makes XmlSetAttribute remove that
                // attribute instead of setting it.
                pair[keyVal] = val?.ToString();
                if (keyVal == 1)
                {
                    XmlSetAttribute(context, pair[0], pair[1]);
                }

                // Toggles between 0 and 1, so the same two-slot buffer holds each name and then
                // its value.
                keyVal = 1 - keyVal;
            }
        }

        [ActionAttr("XmlDeleteAttribute_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlDeleteAttribute(
            AseContext context,
            [ActionParam("XmlDeleteAttribute_param_attributeName")] string attributeName
            )
        {
            if (!ValidateIsElement(context))
            {
                return;
            }

            // The log text names XmlSetAttribute, so messages from this action appear under that
            // label.
            if (string.IsNullOrEmpty(attributeName))
            {
                EngineFuncs.DbPrint(context, $"XmlSetAttribute() Error: attributeName is null or empty string");
                return;
            }

            // The lookup ignores case, so deleting "Class" also removes an attribute written as
            // class.
            XmlAttribute attribute = GetAttribute(context, attributeName);
            if (attribute != null)
            {
                _node.Attributes.Remove(attribute);
            }
        }

        [ActionAttr("XmlGetValue_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public string XmlGetValue(
            AseContext context
            )
        {
            // Returns only the element's first direct text child (see GetNodeValue), not all the
            // text beneath it.
            return !ValidateIsElement(context) ? null : GetNodeValue(_node);
        }

        [ActionAttr("XmlGetValue1_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public string XmlGetValue(
            AseContext context,
            [ActionParam("XmlGetValue_param_xPathQuery")] string xPathQuery
            )
        {
            // A null parameter array makes SelectSingleNode use the cached expression as is,
            // without a variable context.
            return XmlGetValue(context, xPathQuery, null);
        }

        [ActionAttr("XmlGetValue2_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public string XmlGetValue(
            AseContext context,
            [ActionParam("XmlGetValue_param_xPathQueryTemplate")] string xPathQueryTemplate,
            [ActionParam("XmlGetValue_param_queryParams")] params object[] queryParams
            )
        {
            // The query is evaluated from this element, so relative paths like item/@id start
            // here. Results other than elements, such as attributes, are read through
            // GetNodeValue's InnerText branch.
            XPathNavigator node = SelectSingleNode(context, xPathQueryTemplate, queryParams);

            return node == null ? null : GetNodeValue(node.UnderlyingObject as XmlNode);
        }

        [ActionAttr("XmlSetValue1_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlSetValue(
            AseContext context,
            [ActionParam("XmlSetValue_param_newValue")] string newValue
            )
        {
            if (!ValidateIsElement(context))
            {
                return;
            }

            // Edits the first direct text child, or adds one in front of the existing children,
            // leaving child elements in place.
            SetNodeValue(_node, newValue);
        }

        [ActionAttr("XmlSetValue2_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlSetValue(
            AseContext context,
            [ActionParam("XmlSetValue_param_newValue")] string newValue,
            [ActionParam("XmlSetValue_param_xPathQuery")] string xPathQuery
            )
        {
            XmlSetValue(context, newValue, xPathQuery, null);
        }

        [ActionAttr("XmlSetValue3_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlSetValue(
            AseContext context,
            [ActionParam("XmlSetValue_param_newValue")] string newValue,
            [ActionParam("XmlSetValue_param_xPathQueryTemplate")] string xPathQueryTemplate,
            [ActionParam("XmlSetValue_param_queryParams")] params object[] queryParams
            )
        {
            // If the query matches nothing or fails, the call does nothing apart from any logging
            // in SelectSingleNode.
            XPathNavigator node = SelectSingleNode(context, xPathQueryTemplate, queryParams);

            if (node != null)
            {
                // If the match is an attribute, for example @id, its value is replaced through
                // InnerText; if it is an element, its first text child is replaced.
                SetNodeValue(node.UnderlyingObject as XmlNode, newValue);
            }
        }

        [ActionAttr("XmlGetNode1_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlGetNode(
            AseContext context,
            [ActionParam("XmlGetNode_param_xPathQuery")] string xPathQuery
            )
        {
            return XmlGetNode(context, xPathQuery, null);
        }

        [ActionAttr("XmlGetNode2_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlGetNode(
            AseContext context,
            [ActionParam("XmlGetNode_param_xPathQueryTemplate")] string xPathQueryTemplate,
            [ActionParam("XmlGetNode_param_queryParams")] params object[] queryParams
            )
        {
            // Only the first match in document order is used, even when the query matches several
            // nodes.
            XPathNavigator node = SelectSingleNode(context, xPathQueryTemplate, queryParams);

            if (node == null)
            {
                return null;
            }

            XmlNode xmlNode = node.UnderlyingObject as XmlNode;

            // Matches that are not elements, such as @id or text(), give null, even though
            // XmlGetValue with the same query would return their value.
            return xmlNode != null && xmlNode.NodeType == XmlNodeType.Element ? new AseXmlNode(xmlNode) : null;
        }

        [ActionAttr("XmlGetNodes1_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseListVar XmlGetNodes(
            AseContext context,
            [ActionParam("XmlGetNodes_param_xPathQuery")] string xPathQuery
            )
        {
            return XmlGetNodes(context, xPathQuery, null);
        }

        [ActionAttr("XmlGetNodes2_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseListVar XmlGetNodes(
            AseContext context,
            [ActionParam("XmlGetNodes_param_xPathQueryTemplate")] string xPathQueryTemplate,
            [ActionParam("XmlGetNodes_param_queryParams")] params object[] queryParams
            )
        {
            // A null iterator means validation or compilation failed, and it produces an empty
            // list.
            XPathNodeIterator nodes = SelectMultipleNodes(context, xPathQueryTemplate, queryParams);
            AseListVar nodeList = new AseListVar();

            if (nodes != null)
            {
                int count = 0;

                // The iterator starts before the first match, so MoveNext must be called before
                // Current is read.
                while (nodes.MoveNext())
                {
                    XmlNode xmlNode = nodes.Current.UnderlyingObject as XmlNode;

                    // As with XmlGetNode, only element matches are wrapped, and list positions
                    // stay contiguous from 1 even when some matches are skipped.
                    if (xmlNode != null && xmlNode.NodeType == XmlNodeType.Element)
                    {
                        nodeList.SetElement(count + 1, new AseXmlNode(xmlNode));
                        count++;
                    }
                }
            }

            return nodeList;
        }

        [ActionAttr(ActionFlags.LH, "XmlInsert_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public AseXmlNode XmlInsert(
            AseContext context,
            [ActionParam("XmlInsert_param_nodeToInsert")] AseXmlNode nodeToInsert,
            [ActionParam(ActionParamType.Enum, "XmlInsert_param_insertMethod")] XmlNodeInsertMethod insertMethod
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            // Checked here, even though GetInsertNode repeats the test, so this case gets its own
            // error message.
            if (nodeToInsert == null || nodeToInsert._node == null || nodeToInsert._node.NodeType != XmlNodeType.Element)
            {
                EngineFuncs.DbPrint(context, $"XmlInsert() Error: nodeToInsert node is null or is not an element");
                return null;
            }

            // The node inserted is a deep copy (same document) or an imported copy (other
            // document); nodeToInsert itself is not moved.
            XmlNode xmlNode = GetInsertNode(context, nodeToInsert);
            if (xmlNode == null)
            {
                return null;
            }

            // Append and Prepend add the copy as the last or first child of this element.
            // InsertAfter and InsertBefore add it as a sibling, and ReplaceNode swaps it in for
            // this element.
            switch (insertMethod)
            {
                case XmlNodeInsertMethod.AppendChild:
                    _node.AppendChild(xmlNode);
                    break;
                case XmlNodeInsertMethod.PrependChild:
                    _node.PrependChild(xmlNode);
                    break;
                case XmlNodeInsertMethod.InsertAfter:
                    // A root element cannot take a sibling, because a document allows only one
                    // root element, so that case is refused before any change is made.
                    if (_node.ParentNode == null || _node.OwnerDocument.DocumentElement == _node)
                    {
                        EngineFuncs.DbPrint(context, $"XmlInsert() Error: '{insertMethod}' is invalid (node is the root node or node has no parent)");
                        return null;
                    }
                    _node.ParentNode.InsertAfter(xmlNode, _node);
                    break;
                case XmlNodeInsertMethod.InsertBefore:
                    if (_node.ParentNode == null || _node.OwnerDocument.DocumentElement == _node)
                    {
                        EngineFuncs.DbPrint(context, $"XmlInsert() Error: '{insertMethod}' is invalid (node is the root node or node has no parent)");
                        return null;
                    }
                    _node.ParentNode.InsertBefore(xmlNode, _node);
                    break;
                case XmlNodeInsertMethod.ReplaceNode:
                    // For the root element, or a detached element, nothing in any tree changes.
                    // Only this wrapper switches to the copy, and the old node stays wherever it
                    // was.
                    if (_node.ParentNode == null || _node.ParentNode.NodeType == XmlNodeType.Document)
                    {
                        _node = xmlNode;
                    }
                    else
                    {
                        // The old node leaves the tree, but _node still refers to it, so later
                        // actions on this wrapper act on the detached node.
                        _node.ParentNode.ReplaceChild(xmlNode, _node);
                    }
                    break;
                default:
                    EngineFuncs.DbPrint(context, $"XmlInsert() Error: insertMethod '{insertMethod}' is invalid");
                    return null;
            }

            // The result wraps the inserted copy. After a root ReplaceNode, this wrapper and the
            // result refer to the same node.
            return new AseXmlNode(xmlNode);
        }

        [ActionAttr("XmlDelete_DescriptionKey")]
        [ActionParam("AseXmlNode_object")]
        public void XmlDelete(
            AseContext context,
            [ActionParam(ActionParamType.Enum, "XmlDelete_param_deleteMethod")] XmlNodeDeleteMethod deleteMethod
            )
        {
            if (!ValidateIsElement(context))
            {
                return;
            }

            switch (deleteMethod)
            {
                // Only this wrapper is cleared. Any other wrapper or list entry that refers to the
                // same node still holds the now-detached node.
                case XmlNodeDeleteMethod.DeleteNode:
                    if (_node.ParentNode != null)
                    {
                        _node.ParentNode.RemoveChild(_node);
                    }
                    _node = null;
                    break;
                case XmlNodeDeleteMethod.DeleteChildren:
                    // Always removes the current first child until none remain, which avoids index
                    // drift while the collection shrinks.
                    while (_node.HasChildNodes)
                    {
                        _node.RemoveChild(_node.ChildNodes[0]);
                    }
                    break;
                case XmlNodeDeleteMethod.DeleteAttributes:
                    // Removes only attributes; children and text stay.
                    _node.Attributes.RemoveAll();
                    break;
                case XmlNodeDeleteMethod.DeleteChildrenAndAttributes:
                    // XmlElement.RemoveAll removes both the attributes and every child node, but
                    // keeps the element in its parent.
                    _node.RemoveAll();
                    break;
                default:
                    EngineFuncs.DbPrint(context, $"XmlDeleteNode() Error: deleteMethod '{deleteMethod}' is invalid");
                    break;
            }
        }

        [ActionAttr(ActionFlags.LH, "XmlSortNodeList_DescriptionKey")]
        public static int XmlSortNodeList(
            AseContext context,
            [ActionParam("XmlSortNodeList_param_nodeList")] AseListVar nodeList,
            [ActionParam(ActionParamType.Enum, "XmlNodeListSort_param_noresult")] XmlSortNoResultBehavior noResultBehavior,
            [ActionParam("XmlSortNodeList_param_xPathQuery")] string xPathQuery
            )
        {
            // The left-hand form forwards with no query parameters.
            return XmlSortNodeList(context, nodeList, noResultBehavior, xPathQuery, null);
        }

        [ActionAttr("XmlSortNodeList_DescriptionKey")]
        public static int XmlSortNodeList(
            AseContext context,
            [ActionParam("XmlSortNodeList_param_nodeList")] AseListVar nodeList,
            [ActionParam(ActionParamType.Enum, "XmlNodeListSort_param_noresult")] XmlSortNoResultBehavior noResultBehavior,
            [ActionParam("XmlSortNodeList_param_xPathQueryTemplate")] string xPathQueryTemplate,
            [ActionParam("XmlSortNodeList_param_queryParams")] params object[] queryParams
            )
        {
            // A null list returns 0 without changing anything.
            if (nodeList == null)
            {
                EngineFuncs.DbPrint(context, $"XmlSortNodeList() Error: 'nodeList' is null");
                return 0;
            }

            // An empty query is treated as a failed sort: the list is emptied as well as 0 being
            // returned.
            if (string.IsNullOrEmpty(xPathQueryTemplate))
            {
                EngineFuncs.DbPrint(context, $"XmlSortNodeList() Error: query is null or the empty string");
                nodeList.Clear();
                return 0;
            }

            // Holds the items whose query gave no value, kept in their original order, for
            // placement according to noResultBehavior.
            List<AseVariable> noResultList = new List<AseVariable>();
            // Sorting uses culture-aware string comparison rather than numeric comparison, so the
            // values "10" and "9" order as "10", then "9".
            SortedDictionary<string, AseVariable> valueList = new SortedDictionary<string, AseVariable>(StringComparer.InvariantCulture);

            foreach (AseVariable item in nodeList.EnumItems())
            {
                // Items that are not XML nodes are put in neither collection, so they drop out of
                // the list when it is rebuilt below.
                AseXmlNode node = item.Value as AseXmlNode;
                if (node != null)
                {
                    // get the string value to sort on
                    string value = node.XmlGetValue(context, xPathQueryTemplate, queryParams);
                    // Null covers both "no match" and "match with no text child", and both are
                    // treated as no result.
                    if (value == null)
                    {
                        noResultList.Add(item);
                    }
                    else if (!valueList.ContainsKey(value))
                    {
                        // Note: this silently throws out nodes that have the same key as a node already 
                        //  in the above list.
                        valueList.Add(value, item);
                    }
                }
            }

            // now create an array of the sorted values with correct num of entries
            int count = valueList.Count;
            // With Delete, the unmatched items are left out of the output array's size, and so out
            // of the rebuilt list.
            if (noResultBehavior != XmlSortNoResultBehavior.Delete)
            {
                count += noResultList.Count;
            }
            // Trace: values "b", "a", null, "a" for items 1 to 4 give valueList {a: item2, b:
            // item1} and noResultList [item3]. With PlaceAtEnd the result is [item2, item1,
            // item3], and 3 is returned.
            AseVariable[] values = new AseVariable[count];

            int index = 0;
            // Unmatched items go first, in their original order, and the sorted items are written
            // after them.
            if (noResultBehavior == XmlSortNoResultBehavior.PlaceAtBeginning)
            {
                noResultList.CopyTo(values);
                index = noResultList.Count;
            }

            // SortedDictionary enumerates in key order, so the items come out ascending by their
            // sort value.
            foreach (var pair in valueList)
            {
                values[index++] = pair.Value;
            }

            // put the list at the end if that's how to handle it
            if (noResultBehavior == XmlSortNoResultBehavior.PlaceAtEnd)
            {
                // Unmatched items are copied after the last sorted item, filling the rest of the
                // array.
                noResultList.CopyTo(values, index);
            }

            // The list is rebuilt from the array, so its new length, returned below, can be
            // shorter than before because of duplicates, non-node items or deleted no-result
            // items.
            nodeList.Clear();
            nodeList.SetValues(values);
            return values.Length;
        }

        #endregion


        #region Internal helper functions

        [ActionAttr(true)]
        private bool ValidateIsElement(AseContext context)
        {
            // This is the shared guard used by most instance actions. Its log message is the same
            // whether _node is null or has another node type.
            if (_node == null || _node.NodeType != XmlNodeType.Element)
            {
                EngineFuncs.DbPrint(context, $"Error: internal node is null or not an element");
                return false;
            }

            return true;
        }

        [ActionAttr(true)]
        private XmlAttribute GetAttribute(
            AseContext context,
            string attributeName
            )
        {
            // This is a linear scan with an ordinal, case-insensitive comparison, and the first
            // match wins. Callers must have validated _node first, because Attributes is read
            // without a null check.
            foreach (XmlAttribute attribute in _node.Attributes)
            {
                if (string.Equals(attributeName, attribute.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return attribute;
                }
            }

            return null;
        }

        [ActionAttr(true)]
        private XmlNode GetInsertNode(
            AseContext context,
            AseXmlNode fromNode
            )
        {
            // Both this wrapper and fromNode must hold elements; otherwise null is returned and
            // callers treat that as "nothing to insert".
            if (_node != null && _node.NodeType == XmlNodeType.Element &&
                fromNode != null && fromNode._node != null && fromNode._node.NodeType == XmlNodeType.Element
                )
            {
                XmlNode returnNode = fromNode._node;
                // Cloning a node from the same document keeps the original in place. Without it,
                // AppendChild and similar calls would move fromNode's node out of its current
                // position.
                if (returnNode.OwnerDocument == _node.OwnerDocument)
                {
                    returnNode = returnNode.CloneNode(true);
                }
                else
                {
                    // A node from another document cannot be inserted directly. ImportNode with
                    // deep set to true makes a copy owned by this document, including the node's
                    // subtree.
                    returnNode = _node.OwnerDocument.ImportNode(returnNode, true);
                }
                return returnNode;
            }

            return null;
        }

        [ActionAttr(true)]
        private XPathNavigator SelectSingleNode(
            AseContext context,
            string xPathQueryTemplate,
            params object[] queryParams
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            try
            {
                // find the node in the query
                XPathExpression compiledExpression;
                // Looks up the expression by exact text, so queries that differ only in spacing
                // are compiled and cached separately.
                if (_cachedExpressions.Contains(xPathQueryTemplate))
                {
                    compiledExpression = _cachedExpressions[xPathQueryTemplate];
                }
                else
                {
                    compiledExpression = XmlDynamicContext.Compile(xPathQueryTemplate);
                    // Compilation errors throw before this line and are caught below, so invalid
                    // queries are never cached.
                    _cachedExpressions.TryAdd(xPathQueryTemplate, compiledExpression);
                }

                XPathNavigator result = null;
                // Without parameters the shared cached expression is used directly, because no
                // context is attached to it.
                if (queryParams == null || queryParams.Length == 0)
                {
                    result = _node.CreateNavigator().SelectSingleNode(compiledExpression);
                }
                else
                {
                    // create a dynamic context for the parameters
                    XmlDynamicContext dynamicContext = new XmlDynamicContext();
                    for (int index = 0; index < queryParams.Length; index++)
                    {
                        // Parameters are bound in order as var1, var2 and so on, so a template
                        // refers to the first one as $var1.
                        dynamicContext.AddVariable($"var{index + 1}", queryParams[index]);
                    }

                    // Cloning keeps SetContext from attaching this call's variables to the shared
                    // cached expression used by other calls.
                    XPathExpression contextExpression = compiledExpression.Clone();
                    contextExpression.SetContext(dynamicContext);
                    result = _node.CreateNavigator().SelectSingleNode(contextExpression);
                }

                return result;
            }
            catch (Exception e)
            {
                EngineFuncs.DbPrint(context, $"XPath({xPathQueryTemplate}) Error: {e.Message}");
                return null;
            }
        }

        [ActionAttr(true)]
        private XPathNodeIterator SelectMultipleNodes(
            AseContext context,
            string xPathQueryTemplate,
            params object[] queryParams
            )
        {
            if (!ValidateIsElement(context))
            {
                return null;
            }

            try
            {
                // find the node in the query
                XPathExpression compiledExpression;
                // The lookup-and-compile steps are the same as in SelectSingleNode; only the final
                // Select differs.
                if (_cachedExpressions.Contains(xPathQueryTemplate))
                {
                    compiledExpression = _cachedExpressions[xPathQueryTemplate];
                }
                else
                {
                    compiledExpression = XmlDynamicContext.Compile(xPathQueryTemplate);
                    _cachedExpressions.TryAdd(xPathQueryTemplate, compiledExpression);
                }

                XPathNodeIterator result = null; ;
                if (queryParams == null || queryParams.Length == 0)
                {
                    // Select returns an iterator over every match, relative to this element,
                    // rather than only the first match.
                    result = _node.CreateNavigator().Select(compiledExpression);
                }
                else
                {
                    // create a dynamic context for the parameters
                    XmlDynamicContext dynamicContext = new XmlDynamicContext();
                    for (int index = 0; index < queryParams.Length; index++)
                    {
                        dynamicContext.AddVariable($"var{index + 1}", queryParams[index]);
                    }

                    // A clone again keeps this call's parameters off the shared cached expression.
                    XPathExpression contextExpression = compiledExpression.Clone();
                    contextExpression.SetContext(dynamicContext);
                    result = _node.CreateNavigator().Select(contextExpression);
                }

                return result;
            }
            catch (Exception e)
            {
                EngineFuncs.DbPrint(context, $"XPath({xPathQueryTemplate}) Error: {e.Message}");
                return null;
            }
        }

        [ActionAttr(true)]
        private static string EscapeText(string textToEscape)
        {
            // Null and "" are passed through unchanged, since there is nothing to escape.
            return string.IsNullOrEmpty(textToEscape) ? textToEscape : SecurityElement.Escape(textToEscape);
        }

        [ActionAttr(true)]
        private static bool IsNameValid(string name)
        {
            // A name is accepted only when CodeIdentifier.MakeValid returns it unchanged. Any name
            // that MakeValid would rewrite, for example one with a space or a leading digit, is
            // rejected.
            string validName = CodeIdentifier.MakeValid(name);
            return string.Equals(validName, name, StringComparison.Ordinal);
        }

        [ActionAttr(true)]
        private static string ValidateName(string name)
        {
            return CodeIdentifier.MakeValid(name);
        }

        [ActionAttr(true)]
        private static string GetNodeValue(XmlNode node)
        {
            // For an element, only its own text children count; text inside descendants is
            // ignored. For <a><b>t</b></a> the result is null, and for <a>x<b/>y</a> it is "x".
            if (node.NodeType == XmlNodeType.Element)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Only nodes of type Text qualify, so CDATA sections, whitespace-only nodes
                    // and entity references are not returned.
                    if (child.NodeType == XmlNodeType.Text)
                    {
                        return child.Value;
                    }
                }
                return null;
            }

            // Attributes and other non-element nodes return InnerText, which for an attribute is
            // its value.
            return node.InnerText;
        }

        [ActionAttr(true)]
        private static bool SetNodeValue(XmlNode node, string newValue)
        {
            // This mirrors GetNodeValue, so the value that is written is the same one that a later
            // read returns.
            if (node.NodeType == XmlNodeType.Element)
            {
                bool textSet = false;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Text)
                    {
                        child.Value = newValue;
                        textSet = true;
                        break;
                    }
                }

                if (!textSet)
                {
                    // With no text child yet, a new text node is placed first. Setting "v" on
                    // <a><b/></a> gives <a>v<b/></a>.
                    node.PrependChild(node.OwnerDocument.CreateTextNode(newValue));
                }
            }
            else
            {
                // Non-element matches, such as attributes, take the new value through InnerText.
                node.InnerText = newValue;
            }

            // Callers here ignore the result.
            return true;
        }

        [ActionAttr(true)]
        private static XmlNode CreateNode(AseContext context, string xmlString)
        {
            // A null or empty string is refused before parsing and logged.
            if (string.IsNullOrEmpty(xmlString))
            {
                EngineFuncs.DbPrint(context, "CreateNode() Error: xmlString was null or empty.");
                return null;
            }

            try
            {
                // Comments and whitespace-only text are dropped while parsing. As a result, the
                // first text child that GetNodeValue finds is real content rather than
                // indentation.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreWhitespace = true;

                using (XmlReader reader = XmlReader.Create(new StringReader(xmlString), readerSettings))
                {
                    // create a root document to load the element into
                    XmlDocument doc = new XmlDocument();
                    // Load requires exactly one root element. A fragment with several top-level
                    // elements, or plain text, throws and is logged below.
                    doc.Load(reader);

                    // return the loaded element
                    return doc.DocumentElement;
                }
            }
            catch (Exception e)
            {
                // Parse errors are logged together with the input string, and null is returned so
                // factory callers can report failure.
                EngineFuncs.DbPrint(context, $"CreateNode() Error: {e.Message}, input was '{xmlString}'");
                return null;
            }
        }

        #endregion
    }
}
