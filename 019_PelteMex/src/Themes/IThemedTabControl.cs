using System.Drawing;

namespace PelteMex.Themes
{
	/// <summary>
	/// Defines an interface for custom TabControls that want to be themed.
	/// Themed TabControls are required to provide a custom method of getting
	/// the client rect of their tabs (since TabControls aren't simple rects, unlike
	/// buttons) so that we can size child widgets on tabs to fit.
	/// </summary>
	public interface IThemedTabControl
	{
		/// <summary>True if the theme subclass uses parts to define the rendering of each tab shape.</summary>
		bool UsesPartsToDraw { get; }

		/// <summary>Determines the tab client metric specified by ThemedTabControlMetrics.</summary>
		int GetTabMetric(ThemedTabControlMetrics controlMetric);

		/// <summary>
		/// The client rect of the tab, which is the distance from the top of the active tab
		/// body to the bottom of the tab control and from left/right side to the left/right
		/// side of the tab control's tab.
		/// </summary>
		Rectangle GetTabClientRect(Rectangle tabRect, bool isActive);

		/// <summary>
		/// For scanning, we need a rect proportional to the client rect of the tab so we
		/// can highlight it when scanning the tabs (versus child only scanning).
		/// </summary>
		Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive);
	}
}
