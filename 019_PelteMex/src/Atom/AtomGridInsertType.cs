/*
 * Ways to place an item in a grid: shift right, shift down, replace, empty-only or swap.
 */
namespace PelteMex.Atom;

public enum AtomGridInsertType
{
	ShiftRight,
	ShiftDown,
	Replace,
	EmptyOnly,
	Swap
}
