namespace Boardmaker.AppHostServices.Views
{
/// <summary>
/// Presents view elements over the display.
/// </summary>
public interface IOverlayViewPresenter
{
	/// <summary>
	/// Presents the given view over the display.  The view may be removed
	/// via RemoveOverlay.
	/// </summary>
	/// <param name="view">View to display</param>
	/// <param name="bounds">Bounds of the view</param>
	/// <returns>An ID that may be used to remove the view.</returns>
	string ShowOverlay(Microsoft.Maui.Controls.View view, Microsoft.Maui.Controls.Shapes.Rectangle bounds);

	/// <summary>
	/// Removes a view that was previously added via ShowOverlay.
	/// </summary>
	/// <param name="overlayId">ID from a previous call to ShowOverlay.</param>
	void RemoveOverlay(string overlayId);
}
}
