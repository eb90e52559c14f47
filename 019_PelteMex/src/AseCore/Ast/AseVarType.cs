/*
 * Variable shapes. None is an alias of Variable (both 0), so a default value reads as a plain
 * variable.
 */
namespace PelteMex.AseCore.Ast
{
    public enum AseVarType   { Variable, List, Table, None = Variable }
}
