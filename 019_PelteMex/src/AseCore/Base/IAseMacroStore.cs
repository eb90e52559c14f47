/*
 * Looks up a macro by name. It returns a bool, and its body node and parameter array come back
 * through out parameters.
 */
namespace PelteMex.AseCore.Base
{
    public interface IAseMacroStore
    {
        bool GetMacro(string name, out Ast.AstNode execNode, out PelteMex.AseCore.Base.AseParamInfo[] paramArray);
    }
}
