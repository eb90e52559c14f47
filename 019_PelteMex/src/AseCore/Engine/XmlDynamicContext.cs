/*
 * Feeds named values to XPath queries that are evaluated with this context. AddVariable wraps each
 * value in a DynamicVariable that is fixed to one XPath type. ResolveVariable then hands that
 * variable to the query during evaluation. Variables are matched by name alone, whatever their
 * prefix. The context offers no custom functions and keeps whitespace in every node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace PelteMex.AseCore.Engine
{
    /// <summary>
    /// An XPath context that supplies variables ($name) to a compiled query, so query parameters
    /// are passed as values instead of being pasted into the query text.
    /// </summary>
    public class XmlDynamicContext : XsltContext
    {
        /// <summary>
        /// Keyed by name only, so adding a name a second time replaces its earlier value.
        /// </summary>
        private readonly Dictionary<string, IXsltContextVariable> _variables = new Dictionary<string, IXsltContextVariable>();

        /// <summary>
        /// Each context gets its own fresh name table.
        /// </summary>
        public XmlDynamicContext() : base(new NameTable())
        {
        }

        public static XPathExpression Compile(string xpath)
        {
            return XPathExpression.Compile(xpath);
        }

        /// <summary>
        /// Strings, booleans, numbers and nodes keep their XPath type; any other value is passed as
        /// its text.
        /// </summary>
        public void AddVariable(string name, object value)
        {
            _variables[name] = new DynamicVariable(value);
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            // The prefix is ignored, so $p:x and $x find the same entry. A name that was never
            // added fails the query with an XPathException.
            if (_variables.TryGetValue(name, out var variable))
                return variable;
            throw new XPathException($"Variable '${name}' is not defined.");
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] argTypes)
        {
            // Null means this context offers no function of that name.
            return null;
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            // Documents are ordered by an ordinal comparison of their base URIs.
            return string.CompareOrdinal(baseUri, nextbaseUri);
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override bool Whitespace => true;

        private sealed class DynamicVariable : IXsltContextVariable
        {
            private readonly object _value;
            private readonly XPathResultType _type;

            public DynamicVariable(object value)
            {
                // For example, AddVariable("n", 3) stores 3.0 as a Number, so $n = 3 compares as
                // numbers. A DateTime falls to the default branch and is compared as its ToString
                // text in the current culture.
                switch (value)
                {
                    case string _:
                        _value = value; _type = XPathResultType.String; break;
                    case bool _:
                        _value = value; _type = XPathResultType.Boolean; break;
                    case XPathNavigator _:
                        _value = value; _type = XPathResultType.Navigator; break;
                    case XPathNodeIterator _:
                        _value = value; _type = XPathResultType.NodeSet; break;
                    case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _:
                    case long _: case ulong _: case float _: case double _: case decimal _:
                        // XPath has a single number type, so every numeric kind is widened to
                        // double.
                        _value = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture); _type = XPathResultType.Number; break;
                    default:
                        // A null value becomes the empty string, so $v = '' is true for it.
                        _value = value?.ToString() ?? ""; _type = XPathResultType.String; break;
                }
            }

            /// <summary>
            /// Neither local nor a parameter, so the query sees the variable as global.
            /// </summary>
            public bool IsLocal => false;
            public bool IsParam => false;
            public XPathResultType VariableType => _type;

            public object Evaluate(XsltContext xsltContext)
            {
                // A node set is read once by the query, so each evaluation gets a fresh iterator.
                return _value is XPathNodeIterator nodes ? nodes.Clone() : _value;
            }
        }
    }
}
