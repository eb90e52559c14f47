/*
 * Converts literal values (strings, numbers and booleans) between AST nodes, editor literal blocks
 * and script text. It uses the shared base helpers to map between literal kinds and value types.
 */
using System;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class LiteralConverter : ScriptConverterBase, IScriptConverter
    {
        public bool IsNodeSupported(AstNode node)
        {
            return node.Type == AstType.Literal;
        }

        public AstNode ToAstNode(ScriptBlock block)
        {
            if (block.Type != AstType.Literal)
            {
                throw new Exception("Invalid ScriptBlock passed to LiteralConverter.ToAstNode");
            }

            var literal = block as LiteralBlock;

            // The node kind follows the block's ValueType rather than its text. A Number block
            // holding "5" yields a number node, and a String block holding "5" yields a string
            // node.
            return AstNodeFactory(literal.ValueType, literal.Value);
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid AstNode passed to LiteralConverter.ToScript");

            var literal = (AstLiteral)node;

            // only for strings, quote the value and add escapes back in as needed
            if (literal.LiteralType == AstLiteralType.String)
            {
                // A null NodeString is treated as empty, which renders as a pair of empty quotes.
                var reverseNodeEscapeString = node.NodeString ?? "";

                return $"\"{AseTokenizer.EscapeString(reverseNodeEscapeString, 0, reverseNodeEscapeString.Length)}\"";
            }

            // Numbers and booleans are emitted as their stored text, without quotes.
            return literal.NodeString;
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to LiteralConverter.ToScriptBlock");

            var literal = (AstLiteral)node;

            var block = new LiteralBlock
            {
                Raw = literal.TextLine,
                ValueType = GetValueTypeFromNode(literal),
                Value = literal.NodeString
            };

            return block;
        }
    }
}
