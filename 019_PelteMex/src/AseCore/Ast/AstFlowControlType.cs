/*
 * Kinds of flow-control statement: break, continue or return, with Unknown as 0.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstFlowControlType { Unknown, Break, Continue, Return }
}
