/*
 * Command kinds with explicit values: none, rectangle or content.
 */
namespace PelteMex.Atom;

public enum AtomCommandType
{
	None = 0,
	Rectangle = 1,
	Content = 2,
}
