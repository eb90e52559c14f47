/*
 * Shared helpers for the script converters. They map between editor value types, AST literal kinds
 * and .NET parameter types, and they extract the right side of an assignment line. AstNodeFactory
 * and GetValueTypeFromNode throw for kinds they do not cover, while ToRubiconValueType falls back
 * to String.
 */
using System;
using PelteMex.AseAtom;
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class ScriptConverterBase
    {
        protected AstNode AstNodeFactory(RubiconValueType type, string tokenValue)
        {
            switch (type)
            {
                case RubiconValueType.Variable:
                    return new AstVariable(tokenValue);
                case RubiconValueType.String:
                // Atom values are carried as string nodes, so the AST holds them with the same
                // node kind as plain strings.
                case RubiconValueType.Atom:
                    return new AstString(tokenValue);
                case RubiconValueType.Number:
                    return new AstNumber(tokenValue);
                case RubiconValueType.Boolean:
                    return AstNode.Factory(tokenValue);
                default:
                    throw new Exception("type cannot be converted to AstNode");
            }
        }

        protected RubiconValueType GetValueTypeFromNode(AstNode node)
        {
            switch (node.Type)
            {
                case AstType.Variable:
                    return RubiconValueType.Variable;
                case AstType.Literal:
                    // Literals are refined by their literal kind. A function node maps to Function
                    // without its contents being examined.
                    return GetValueTypeFromLiteral((AstLiteral)node);
                case AstType.Function:
                    return RubiconValueType.Function;
                default:
                    throw new Exception("node type cannot be converted to RubiconValueType");
            }
        }

        RubiconValueType GetValueTypeFromLiteral(AstLiteral node)
        {
            switch (node.LiteralType)
            {
                case AstLiteralType.False:
                case AstLiteralType.True:
                    return RubiconValueType.Boolean;
                case AstLiteralType.Number:
                    return RubiconValueType.Number;
                case AstLiteralType.String:
                    return RubiconValueType.String;
                default:
                    throw new Exception("node cannot be converted to RubiconValueType");
            }
        }

        protected string GetRhs(string line)
        {
            // Takes everything after the first '=' and trims it, so "x = a + b" gives "a + b". A
            // line with no '=' gives the whole line trimmed, because IndexOf returns -1 and the
            // substring starts at 0.
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        protected RubiconValueType ToRubiconValueType(Type type)
        {
            // object is treated as Atom as well. Only double maps to Number and only bool to
            // Boolean, so other numeric types such as int fall through to String.
            if(type == typeof(AtomRef) ||
               type.IsSubclassOf(typeof(AtomRef)) ||
               type == typeof(object))
            {
                return RubiconValueType.Atom;
            }
            else if(type == typeof(double))
            {
                return RubiconValueType.Number;
            }
            else if (type == typeof(bool))
            {
                return RubiconValueType.Boolean;
            }
            else
            {
                return RubiconValueType.String;
            }
        }
    }
}
