/*
 * Literal kinds in the AST: null, true, false, string and number, with Unknown as 0.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstLiteralType { Unknown, Null, True, False, String, Number }
}
