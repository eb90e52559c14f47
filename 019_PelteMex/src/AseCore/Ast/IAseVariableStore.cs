/*
 * Looks up a variable reference by name and enumerates all references. SetVariable returns an
 * IAseVariableStore rather than void.
 */
using System.Collections.Generic;

namespace PelteMex.AseCore.Ast
{
    public interface IAseVariableStore
    {
        AseVarRef GetVariable(string varName);
        IAseVariableStore SetVariable(string varName, AseVariable var);
        IEnumerable<AseVarRef> GetVariablesEnumerator();
    }
}
