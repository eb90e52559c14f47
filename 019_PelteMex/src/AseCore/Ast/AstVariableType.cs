/*
 * Whether a variable is regular or dynamic.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AstVariableType { Regular, Dynamic }
}
