/*
 * Conditional node whose children are the condition, the true branch and an optional third branch
 * taken when the condition fails. PreExecute pushes only the condition. Execute pops its value,
 * converts it with ToBoolean and hands the chosen branch to PushNode with the loop flag false.
 */
namespace PelteMex.AseCore.Ast
{
    public class AstIf : AstKeyword
    {
        public override AstType Type => AstType.If;
        public override string NodeString => "IF";

        public override bool CanStep => true;
        public override bool CanExecute => true;
        public override bool IsEndableBlock => true;

        public AstNode ExpressionNode
        {
            get
            {
                if (NumChildren <= 0)
                    return null;

                return Children.First;
            }
        }

        public AstNode TrueNode
        {
            get
            {
                if (NumChildren <= 1)
                    return null;

                return ExpressionNode.Next;
            }
        }

        public AstIf()
        {
        }

        public AstIf(AstFlag flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// The condition and the true branch must both be non-null; otherwise the node is left with
        /// no children.
        /// </summary>
        public AstIf(AstNode expNode, AstNode trueNode)
        {
            if (expNode != null && trueNode != null)
            {
                Children.Add(expNode);
                Children.Add(trueNode);
            }
        }

        /// <summary>
        /// The false branch is added only alongside a non-null condition and true branch.
        /// </summary>
        public AstIf(AstNode expNode, AstNode trueNode, AstNode falseNode)
        {
            if (expNode != null && trueNode != null)
            {
                Children.Add(expNode);
                Children.Add(trueNode);

                if (falseNode != null)
                    Children.Add(falseNode);
            }
        }

        public override AstNode Clone()
        {
            AstIf cloned = new AstIf();
            DoClone(cloned);
            return cloned;
        }

        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (context == null || NumChildren < 2)
                return false;

            AstNode expNode = Children.First;
            context.PushParam(this, expNode);
            return true;
        }

        public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            if (!ValidateExecute(context, (NumChildren >= 2), out newNode, out rtrnValue))
                return AstExecResult.Error;

            AstNode node = Children.First;
            bool condition = ToBoolean(context.PopParam(this));

            // Step from the condition to the true branch, then one node further when the condition
            // is false. With three children a false condition picks Children[2]; with two children
            // it yields null.
            node = node.Next;
            if (!condition)
                node = node.Next;

            return PushNode(node, false, out newNode);
        }
    }
}
