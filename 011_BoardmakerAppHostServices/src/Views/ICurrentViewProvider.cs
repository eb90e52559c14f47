namespace Boardmaker.AppHostServices.Views;

/// <summary>
/// Provides access to the MAUI application's current root page, navigation,
/// and view presenter.
/// </summary>
public interface ICurrentViewProvider
{
	/// <summary>
	/// Can change as the root page changes, so read it at use rather than caching it.
	/// </summary>
	Microsoft.Maui.Controls.Page CurrentPage { get; }
	Microsoft.Maui.Controls.INavigation Navigation { get; }
	/// <summary>
	/// Overlays shown through this presenter are removed by the ID that ShowOverlay returns.
	/// </summary>
	IOverlayViewPresenter OverlayViewPresenter { get; }
}
