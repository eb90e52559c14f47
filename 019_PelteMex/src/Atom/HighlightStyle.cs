/*
 * Highlight looks: none, outline, invert, overlay or zoom.
 */
namespace PelteMex.Atom;

public enum HighlightStyle
{
	None,
	Outline,
	Invert,
	Overlay,
	Zoom
}
