/*
 * Break statement node whose execution yields no next node and a null value, reporting only
 * AstExecResult.Break through ReturnExecute for whatever invoked Execute to act on.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstBreak : AstFlowControl
    {
        public override string NodeString => "BREAK";

        public override AstFlowControlType FlowControlType => AstFlowControlType.Break;

        public AstBreak()
        {
        }

        public AstBreak(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            return ReturnExecute(AstExecResult.Break, null, out newNode, out rtrnValue);
        }

        public override AstNode Clone()
        {
            AstBreak cloned = new AstBreak();
            DoClone(cloned);
            return cloned;
        }
    }
}
