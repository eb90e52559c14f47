/*
 * Draws highlights on screen model items, atoms or raw rectangles, and shows pending-selection
 * progress.
 */
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom;

public interface IScreenModelHelper
{
	bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
	/// <summary>
	/// Overloads take a single rectangle or an array; removePrevious is passed with each call.
	/// </summary>
	bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious);
	bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious);
	bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
	/// <summary>
	/// The percentage here is a ushort.
	/// </summary>
	bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor);
}
