/*
 * Option visibility: DesignOnly, which is the default, Always or Never.
 */
namespace PelteMex.Atom;

public enum AtomOptionVisibility
{
	DesignOnly,
	Always,
	Never
}
