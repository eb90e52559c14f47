/*
 * Event callback that receives the current zoom as a float.
 */
namespace PelteMex.Rubicon.Design;

public delegate void CurrentZoomChangedEventHandler(float currentZoom);
