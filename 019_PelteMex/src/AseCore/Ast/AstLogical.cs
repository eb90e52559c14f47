/*
 * AND, OR and NOT nodes combine operands popped from the context, and Evaluate pops both operands
 * of AND and OR before combining them. Numbers and bools are converted with ToBoolean; any other
 * operand type is judged only by whether it is null.
 */
namespace PelteMex.AseCore.Ast;

public class AstAnd : AstBinaryOperator
{
	public override string NodeString => "AND";

	public override int Precedence => 4;

	public override int NumOperands => 2;

	public AstAnd()
	{
	}

	public override AstNode Clone()
	{
		AstAnd astAnd = new AstAnd();
		DoClone(astAnd);
		return astAnd;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return false;
		}
		// Only the first operand's type picks the rule; when it is numeric or bool, obj2 is
		// converted with ToBoolean too, whatever its type.
		if (IsNumberType(obj) || obj is bool)
		{
			return ToBoolean(obj) && ToBoolean(obj2);
		}
		if (obj != null && obj2 != null)
		{
			return true;
		}
		return false;
	}
}
public class AstOr : AstBinaryOperator
{
	public override string NodeString => "OR";

	public override int Precedence => 3;

	public override int NumOperands => 2;

	public AstOr()
	{
	}

	public override AstNode Clone()
	{
		AstOr astOr = new AstOr();
		DoClone(astOr);
		return astOr;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return false;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return ToBoolean(obj) || ToBoolean(obj2);
		}
		// In the non-numeric case the result is true if either operand is non-null.
		if (obj == null && obj2 == null)
		{
			return false;
		}
		return true;
	}
}
public class AstNot : AstPrefixOperator
{
	public override string NodeString => "!";

	public override int Precedence => 10;

	public override int NumOperands => 1;

	public AstNot()
	{
	}

	public override AstNode Clone()
	{
		AstNot astNot = new AstNot();
		DoClone(astNot);
		return astNot;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (!GetOneParam(context, out var obj))
		{
			return null;
		}
		// Non-numeric, non-bool operands pass through unchanged, and a missing operand yields
		// null.
		if (IsNumberType(obj) || obj is bool)
		{
			return !ToBoolean(obj);
		}
		return obj;
	}
}
