/*
 * Contract for a view exposing an untyped, possibly null JavascriptInterface object.
 */
namespace Boardmaker.Editor.Services.Views;

public interface IOverlayView 
{
	public object? JavascriptInterface { get; }
}
