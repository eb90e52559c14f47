/*
 * Scroll directions as bits; Both equals Horizontal | Vertical, that is 0x01 | 0x02 = 0x03.
 */
namespace PelteMex.Atom;

public enum AtomScrollType
{
	None		= 0x00,
	Horizontal	= 0x01,
	Vertical	= 0x02,
	Both		= 0x03
}
