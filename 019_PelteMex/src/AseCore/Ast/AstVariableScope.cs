/*
 * Where a variable is looked up: default resolution, local scope or global scope.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstVariableScope { Default, Local, Global }
}
