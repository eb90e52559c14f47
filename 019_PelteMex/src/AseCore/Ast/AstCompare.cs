/*
 * Comparison operators share one Evaluate. It takes both operands, asks the context's Compare for
 * an integer ordering result, and lets each subclass's DoCompare turn the sign of that integer
 * into a bool. Equality and inequality have precedence 5, below the 6 of the ordering operators.
 */
namespace PelteMex.AseCore.Ast;

public abstract class AstCompare : AstBinaryOperator
{
	public override int Precedence => 6;

	public override int NumOperands => 2;

	public AstCompare()
	{
	}

	public AstCompare(AstNode expNode1, AstNode expNode2)
		: base(expNode1, expNode2)
	{
	}

	/// <summary>
	/// Maps the context's Compare result to true or false; the base returns false, so a comparison
	/// without an override never holds.
	/// </summary>
	protected virtual bool DoCompare(int result)
	{
		return false;
	}

	public override object Evaluate(IAstExecContext context)
	{
		// With fewer than two operands the comparison is simply false rather than an error.
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return false;
		}
		// Example: if Compare yields a negative number, AstLessThan, AstLessThanOrEqual and
		// AstNotEqual return true, while AstGreaterThan, AstGreaterThanOrEqual and AstEqual return
		// false.
		return DoCompare(context.Compare(obj, obj2));
	}
}
public class AstEqual : AstCompare
{
	public override string NodeString => "=";

	/// <summary>
	/// Overrides the inherited 6, putting = below the precedence of &lt;, &gt;, &lt;= and &gt;=.
	/// </summary>
	public override int Precedence => 5;

	public AstEqual()
	{
	}

	public AstEqual(AstNode expNode1, AstNode expNode2)
		: base(expNode1, expNode2)
	{
	}

	public override AstNode Clone()
	{
		AstEqual astEqual = new AstEqual();
		DoClone(astEqual);
		return astEqual;
	}

	protected override bool DoCompare(int result)
	{
		return result == 0;
	}
}
public class AstNotEqual : AstCompare
{
	public override string NodeString => "!=";

	public override int Precedence => 5;

	public AstNotEqual()
	{
	}

	public override AstNode Clone()
	{
		AstNotEqual astNotEqual = new AstNotEqual();
		DoClone(astNotEqual);
		return astNotEqual;
	}

	protected override bool DoCompare(int result)
	{
		return result != 0;
	}
}
public class AstLessThan : AstCompare
{
	public override string NodeString => "<";

	public AstLessThan()
	{
	}

	public override AstNode Clone()
	{
		AstLessThan astLessThan = new AstLessThan();
		DoClone(astLessThan);
		return astLessThan;
	}

	protected override bool DoCompare(int result)
	{
		return result < 0;
	}
}
public class AstGreaterThan : AstCompare
{
	public override string NodeString => ">";

	public AstGreaterThan()
	{
	}

	public override AstNode Clone()
	{
		AstGreaterThan astGreaterThan = new AstGreaterThan();
		DoClone(astGreaterThan);
		return astGreaterThan;
	}

	protected override bool DoCompare(int result)
	{
		return result > 0;
	}
}
public class AstLessThanOrEqual : AstCompare
{
	public override string NodeString => "<=";

	public AstLessThanOrEqual()
	{
	}

	public override AstNode Clone()
	{
		AstLessThanOrEqual astLessThanOrEqual = new AstLessThanOrEqual();
		DoClone(astLessThanOrEqual);
		return astLessThanOrEqual;
	}

	protected override bool DoCompare(int result)
	{
		return result <= 0;
	}
}
public class AstGreaterThanOrEqual : AstCompare
{
	public override string NodeString => ">=";

	public AstGreaterThanOrEqual()
	{
	}

	public override AstNode Clone()
	{
		AstGreaterThanOrEqual astGreaterThanOrEqual = new AstGreaterThanOrEqual();
		DoClone(astGreaterThanOrEqual);
		return astGreaterThanOrEqual;
	}

	protected override bool DoCompare(int result)
	{
		return result >= 0;
	}
}
