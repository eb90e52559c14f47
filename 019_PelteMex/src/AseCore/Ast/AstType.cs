/*
 * Node kinds of the script AST, covering statements, expressions and tokens.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstType
    {
        Block,
        If,
        ElseIf,
        Else,
        Loop,
        Random,
        Option,
        Assignment,
        FlowControl,
        End,
        Comment,
        ScriptBlock,
        Function,
        Variable,
        Literal,
        Operator,
        ArrayIndex,
        Token,
        /// <summary>
        /// None is 18, not 0, so a default AstType is Block. Action is an alias of Function (12),
        /// so the two compare equal.
        /// </summary>
        None,
        Action = Function
    }
}
