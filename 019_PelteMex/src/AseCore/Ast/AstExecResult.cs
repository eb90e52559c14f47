/*
 * Outcome of executing an AST node: error, ok, break, continue or return, or a request to push a
 * block, a loop block or a recursion.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstExecResult
    {
        Error,
        Ok,
        Break,
        Continue,
        Return,
        PushBlock,
        PushBlockLoop,
        PushRecurse
    }
}
