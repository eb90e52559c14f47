/*
 * Loop forms in the AST: while, for and simple for, with Unknown as 0.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstLoopType { Unknown, While, For, SimpleFor }
}
