/*
 * Modifier keys as separate bits, so Shift | Control is 0x3.
 */
namespace PelteMex.Atom
{
	public enum ModifierKeys
	{
		None			= 0,
		Shift			= 0x1,
		Control			= 0x2,
		Alt				= 0x4,
		AltGr			= 0x8,
		CapsLock		= 0x10
	}
}
