/*
 * Category names for grouping atom properties, from Type to DragNDrop.
 */
namespace PelteMex.Atom;

public enum AtomPropertyGroup
{
	Type,
	Layout,
	Content,
	Background,
	Font,
	Symbolate,
	Theme,
	Style,
	StyleOverride,
	Status,
	Programming,
	DragNDrop
}
