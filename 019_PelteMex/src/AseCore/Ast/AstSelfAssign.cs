/*
 * Compound assignment nodes such as += resolve their left child to a variable reference and apply
 * the right-hand value through DoIncrement. PreExecute queues only the value child and runs the
 * variable child's own PreExecute. Evaluate therefore pops one parameter and gets the variable
 * from the left child's EvaluateAsRef.
 */
namespace PelteMex.AseCore.Ast;

public abstract class AstSelfAssign : AstBinaryOperator
{
	public override int Precedence => 2;

	public override int NumOperands => 2;

	public AstSelfAssign()
	{
	}

	public AstSelfAssign(AstNode expNode, AstNode valNode)
		: base(expNode, valNode)
	{
	}

	protected virtual object DoIncrement(AseVariable var, object value)
	{
		return null;
	}

	public override bool PreExecute(IAstExecContext context, bool loop)
	{
		bool result = false;
		// Nothing is queued unless the left child is a variable, and PreExecute returns false in
		// every case.
		if (base.NumChildren > 0 && base.Children[0].Type == AstType.Variable)
		{
			if (base.NumChildren > 1)
			{
				context.PushParam(this, base.Children[1]);
			}
			base.Children[0].PreExecute(context, loop);
		}
		return result;
	}

	public override object Evaluate(IAstExecContext context)
	{
		int incParams = GetIncParams(context, out var var, out var obj);
		if (incParams < 2)
		{
			if (incParams == 1 && var != null)
			{
				return var.Value;
			}
			return null;
		}
		if (var == null)
		{
			return null;
		}
		return DoIncrement(var, obj);
	}

	protected int GetIncParams(IAstExecContext context, out AseVariable var, out object obj)
	{
		AstNode astNode = null;
		AstNode next = null;
		if (base.NumChildren >= 2)
		{
			astNode = base.Children.First;
			if (astNode != null)
			{
				next = astNode.Next;
			}
		}
		// At least two children are required, and the first must be a variable; otherwise this
		// returns 0 with both outputs null.
		if (astNode == null || next == null || astNode.Type != AstType.Variable)
		{
			var = null;
			obj = null;
			return 0;
		}
		AseVarRef aseVarRef = (astNode as AstVariable).EvaluateAsRef(context) as AseVarRef;
		if (aseVarRef == null || aseVarRef.Var == null)
		{
			var = null;
		}
		else
		{
			var = aseVarRef.Var;
		}
		// The value is popped even when the reference could not be resolved, consuming what
		// PreExecute pushed.
		obj = context.PopParam(this);
		return 2;
	}
}
public class AstAddAssign : AstSelfAssign
{
	public override string NodeString => "+=";

	public AstAddAssign()
	{
	}

	public override AstNode Clone()
	{
		AstAddAssign astAddAssign = new AstAddAssign();
		DoClone(astAddAssign);
		return astAddAssign;
	}

	protected override object DoIncrement(AseVariable var, object value)
	{
		// A null variable is assigned the converted value, which is also returned.
		if (var.Value == null)
		{
			return var.Value = ToDouble(value);
		}
		if (IsNumberType(var.Value))
		{
			var.Value = ToDouble(var.Value) + ToDouble(value);
		}
		else
		{
			// A non-null, non-numeric value is concatenated as text, e.g. "ab" += 3 gives "ab3".
			var.Value = string.Concat(var.Value, value);
		}
		return var.Value;
	}
}
