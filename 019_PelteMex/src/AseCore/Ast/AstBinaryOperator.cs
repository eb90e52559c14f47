/*
 * Base class for two-operand expression nodes. PreExecute queues the operand children on the
 * context. Each subclass's Evaluate then retrieves them through GetTwoParams, which reports how
 * many operands it obtained.
 */
namespace PelteMex.AseCore.Ast;

public abstract class AstBinaryOperator : AstOperator
{
	public override AstOperatorType OpType => AstOperatorType.Binary;

	public AstBinaryOperator()
	{
	}

	public AstBinaryOperator(AstNode expNode1, AstNode expNode2)
	{
		if (expNode1 != null && expNode2 != null)
		{
			base.Children.Add(expNode1);
			base.Children.Add(expNode2);
		}
	}

	public override bool PreExecute(IAstExecContext context, bool loop)
	{
		if (base.NumChildren <= 0)
		{
			return false;
		}
		if (base.NumChildren > 1)
		{
			// Children[1] is pushed before Children[0], and GetTwoParams assigns its first pop to
			// obj1.
			context.PushParam(this, base.Children[1]);
		}
		context.PushParam(this, base.Children[0]);
		return true;
	}

	protected int GetTwoParams(IAstExecContext context, out object obj1, out object obj2)
	{
		if (base.NumChildren < 1)
		{
			obj1 = (obj2 = null);
			return 0;
		}
		obj1 = context.PopParam(this);
		if (base.NumChildren == 1)
		{
			obj2 = null;
			return 1;
		}
		obj2 = context.PopParam(this);
		return 2;
	}
}
