/*
 * Common base for break, continue and return nodes, which are steppable and executable.
 * ReturnExecute clears newNode, hands back the given value and returns the given result, so these
 * nodes never push a child to run.
 */
namespace PelteMex.AseCore.Ast
{
    public abstract class AstFlowControl : AstKeyword
    {
        public override AstType Type => AstType.FlowControl;
        public override bool CanStep => true;
        public override bool CanExecute => true;

        public virtual AstFlowControlType FlowControlType => AstFlowControlType.Unknown;

        protected AstFlowControl()
        {
        }

        protected AstExecResult ReturnExecute(AstExecResult result, object value, out AstNode newNode, out object rtrnValue)
        {
            newNode = null;
            rtrnValue = value;
            return result;
        }
    }
}
