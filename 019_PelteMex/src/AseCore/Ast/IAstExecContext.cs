/*
 * Execution context for running AST nodes. It provides a random source, and parameters pushed and
 * popped against the executing node. It also runs functions with their return value given through
 * an out parameter, gets and sets variables in local or global scope, and compares two values as
 * an int.
 */
using System;

namespace PelteMex.AseCore.Ast
{
    public interface IAstExecContext
    {
        Random Random { get; }
        bool PushParam(AstNode execNode, AstNode valueNode);
        object PopParam(AstNode execNode);
        AstExecResult ExecuteFunction(AstFunction funcNode, out object rtrnValue);
        AseVarRef GetVariable(string varName);
        AseVarRef GetGlobal(string varName);
        AseVarRef GetLocal(string varName);
        IAseVariableStore SetGlobal(string varName, AseVariable var);
        IAseVariableStore SetLocal(string varName, AseVariable var);
        int Compare(object a, object b);
    }
}
