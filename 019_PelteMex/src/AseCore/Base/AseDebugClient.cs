/*
 * Connects a debugger to script execution. It prints debug text, and through ShouldExecute it
 * decides, for a context and its current node, whether to run that node. It is told when contexts
 * are added, removed, paused or unpaused, and it can break execution.
 */
using PelteMex.AseCore.Engine;

namespace PelteMex.AseCore.Base
{
    using PelteMex.AseCore.Ast;

    public enum DebuggerContextChangeType
    {
        ContextAdded,
        ContextRemoved,
        ContextPaused,
        ContextUnpaused
    }

    public interface IAseDebugger
    {
        void DebugPrint(string str);
        bool ShouldExecute(AseContext context, AstNode currentNode);
        void NotifyContextChanged(DebuggerContextChangeType notifyType, AseContext context);
        void BreakScriptExecution();
    };
}
