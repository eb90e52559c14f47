using System;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseCore.Ast;

public class AstNegate : AstPrefixOperator
{
	public override string NodeString => "-";

	public override int Precedence => 10;

	public override int NumOperands => 1;

	public AstNegate()
	{
	}

	public AstNegate(AstNode expNode)
		: base(expNode)
	{
	}

	public override AstNode Clone()
	{
		AstNegate astNegate = new AstNegate();
		DoClone(astNegate);
		return astNegate;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (!GetOneParam(context, out var obj))
		{
			return null;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			// In this branch the result is a negated double, bools included.
			return -ToDouble(obj);
		}
		return obj;
	}
}
public class AstExponent : AstBinaryOperator
{
	public override string NodeString => "^";

	public override int Precedence => 9;

	/// <summary>
	/// Right associativity means 2^3^2 is read as 2^(3^2).
	/// </summary>
	public override AstAssociativity Associativity => AstAssociativity.Right;

	public override int NumOperands => 2;

	public AstExponent()
	{
	}

	public override AstNode Clone()
	{
		AstExponent astExponent = new AstExponent();
		DoClone(astExponent);
		return astExponent;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			// With one operand this returns it unchanged; with none, obj is null.
			return obj;
		}
		if (obj == null)
		{
			// This is int 0, unlike the double results of the numeric branch.
			return 0;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return Math.Pow(ToDouble(obj), ToDouble(obj2));
		}
		return obj;
	}
}
public class AstModulus : AstBinaryOperator
{
	public override string NodeString => "%";

	public override int Precedence => 8;

	public override int NumOperands => 2;

	public AstModulus()
	{
	}

	public override AstNode Clone()
	{
		AstModulus astModulus = new AstModulus();
		DoClone(astModulus);
		return astModulus;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return obj;
		}
		if (obj == null)
		{
			return 0;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return ToDouble(obj) % ToDouble(obj2);
		}
		return obj;
	}
}
public class AstMultiply : AstBinaryOperator
{
	public override string NodeString => "*";

	public override int Precedence => 8;

	public override int NumOperands => 2;

	public AstMultiply()
	{
	}

	public override AstNode Clone()
	{
		AstMultiply astMultiply = new AstMultiply();
		DoClone(astMultiply);
		return astMultiply;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return obj;
		}
		if (obj == null)
		{
			return 0;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return ToDouble(obj) * ToDouble(obj2);
		}
		return obj;
	}
}
public class AstDivide : AstBinaryOperator
{
	public override string NodeString => "/";

	public override int Precedence => 8;

	public override int NumOperands => 2;

	public AstDivide()
	{
	}

	public override AstNode Clone()
	{
		AstDivide astDivide = new AstDivide();
		DoClone(astDivide);
		return astDivide;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return obj;
		}
		if (obj == null)
		{
			return 0;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			// Division by zero follows double arithmetic, e.g. 1/0 gives positive infinity, not an
			// exception.
			return ToDouble(obj) / ToDouble(obj2);
		}
		return obj;
	}
}
public class AstAdd : AstBinaryOperator
{
	public override string NodeString => "+";

	public override int Precedence => 7;

	public override int NumOperands => 2;

	public AstAdd()
	{
	}

	public override AstNode Clone()
	{
		AstAdd astAdd = new AstAdd();
		DoClone(astAdd);
		return astAdd;
	}

	public override object Evaluate(IAstExecContext context)
	{
		if (GetTwoParams(context, out var obj, out var obj2) < 2)
		{
			return obj;
		}
		if (obj == null)
		{
			return obj2;
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return ToDouble(obj) + ToDouble(obj2);
		}
		if (obj is string)
		{
			// Any right operand is appended by string concatenation, e.g. "a" + 2 gives "a2"; a
			// null right operand adds nothing.
			return (string)obj + obj2;
		}
		if (obj is AseDateTime && IsNumberType(obj2))
		{
			// Numbers added to a date count as seconds: date + 90 returns a new AseDateTime 90
			// seconds later.
			return new AseDateTime(((AseDateTime)obj)._dateTime.AddSeconds(ToDouble(obj2)));
		}
		return obj;
	}
}
public class AstSubtract : AstBinaryOperator
{
	public override string NodeString => "-";

	public override int Precedence => 7;

	public override int NumOperands => _numOperands;

	/// <summary>
	/// Starts at 2; DecOperandCount can lower it to 1 but never below, so the same node can act as
	/// unary minus.
	/// </summary>
	protected int _numOperands = 2;

	public AstSubtract()
	{
	}

	public override AstNode Clone()
	{
		AstSubtract astSubtract = new AstSubtract();
		DoClone(astSubtract);
		return astSubtract;
	}

	public override void DecOperandCount()
	{
		if (_numOperands > 1)
		{
			_numOperands--;
		}
	}

	public override object Evaluate(IAstExecContext context)
	{
		// GetTwoParams returns 0, 1 or 2 depending on how many children the node has.
		int twoParams = GetTwoParams(context, out var obj, out var obj2);
		if (twoParams == 0)
		{
			return 0;
		}
		if (twoParams == 1)
		{
			if (IsNumberType(obj) || obj is bool)
			{
				return -ToDouble(obj);
			}
			return obj;
		}
		if (obj == null)
		{
			if (obj2 is AseDateTime)
			{
				return -EngineFuncs.NsecToDouble(((AseDateTime)obj2)._dateTime.Ticks);
			}
			return -ToDouble(obj2);
		}
		if (IsNumberType(obj) || obj is bool)
		{
			return ToDouble(obj) - ToDouble(obj2);
		}
		if (obj is AseDateTime)
		{
			if (obj2 is AseDateTime)
			{
				// Date minus date yields the tick difference passed through
				// EngineFuncs.NsecToDouble, not a date.
				return EngineFuncs.NsecToDouble(((AseDateTime)obj)._dateTime.Ticks - ((AseDateTime)obj2)._dateTime.Ticks);
			}
			if (IsNumberType(obj2))
			{
				// Date minus number moves the date back that many seconds.
				return new AseDateTime(((AseDateTime)obj)._dateTime.AddSeconds(-ToDouble(obj2)));
			}
		}
		return obj;
	}
}
