/*
 * Constraint on a variable's values: none, numeric, a numeric list, or an enum.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AseVarConstraintType { None, Numeric, NumericList, Enum }
}
