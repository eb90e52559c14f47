/*
 * Operator associativity: none, left or right, which decides how a chain of operators of equal
 * precedence groups.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstAssociativity
    {
		None,
		Left,
		Right
	}
}
