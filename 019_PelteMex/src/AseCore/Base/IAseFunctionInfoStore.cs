/*
 * Finds a script function's info by name together with its parameter count, and enumerates every
 * function through a callback.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Base
{
    public delegate void AseFunctionEnumDelegate(AseFunctionInfo info);

    public interface IAseFunctionInfoStore
    {
        AseFunctionInfo FindFunction(string funcName, int numParams);
        void EnumFunctions(AseFunctionEnumDelegate callback);
    }
}
