/*
 * Assigns a value to a variable in two phases. PreExecute queues the right-hand expression (second
 * child) and then lets the target variable (first child) queue its own index nodes on the context.
 * Evaluate resolves the target as a writable AseVarRef, pops the expression value and stores it.
 * It returns the stored value, so the assignment can also serve as an expression.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstAssignment : AstNode
    {
        public override AstType Type => AstType.Assignment;
        public override string NodeString => "ASSIGN";
        public override int Precedence => 2;
        public override bool CanStep => true;

        public AstNode TargetNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children.First;
            }
        }

        public AstNode ExpressionNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return TargetNode.Next;
            }
        }

        public AstAssignment()
        {
        }

        public AstAssignment(AstFlag flags)
        {
            Flags = flags;
        }

        public override AstNode Clone()
        {
            AstAssignment cloned = new AstAssignment();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (NumChildren < 2)
                return false;

            AstNode expNode = Children[1];
            context.PushParam(this, expNode);

            AstNode var = Children[0];
            var.PreExecute(context, loop);

            return true;
        }

        public override object Evaluate(IAstExecContext context)
        {
            if (context == null || NumChildren < 2)
                return null;

            AstNode var = Children.First;
            if (var == null || var.Type != AstType.Variable)
                return null;

            // The target is resolved before this node's PopParam. This mirrors PreExecute, where
            // the expression was pushed before the variable's index nodes.
            AseVarRef varRef = (var as AstVariable).EvaluateAsRef(context) as AseVarRef;
            object expVal = context.PopParam(this);

            if (varRef == null)
                return null;

            varRef.SetValue(expVal);
            return expVal;
        }
    }
}
