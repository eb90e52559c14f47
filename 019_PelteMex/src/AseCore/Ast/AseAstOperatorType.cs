/*
 * Operator keywords (and, or, not) and the position an AST operator takes: prefix, postfix or
 * binary.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstOperatorKeywordType { And, Or, Not }
    public enum AstOperatorType { Unknown, Prefix, Postfix, Binary }
}
