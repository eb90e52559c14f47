/*
 * Horizontal and vertical spacing changes: same, increase, decrease, remove.
 */
namespace PelteMex.AppManager;

public enum SpacingType
{
	HorzSame,
	HorzInc,
	HorzDec,
	HorzRemove,
	VertSame,
	VertInc,
	VertDec,
	VertRemove
}
