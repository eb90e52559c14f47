/*
 * Enumerates the kinds of design-surface operation, from selection through zoom and pan.
 */
namespace PelteMex.AppManager;

public enum DesignOpType
{
	Selection,
	DynamicSelection,
	RectArray,
	CircArray,
	Marquee,
	Move,
	Resize,
	GenericPlacement,
	FreeformCreation,
	Zoom,
	Pan,
	ScanOrder
}
