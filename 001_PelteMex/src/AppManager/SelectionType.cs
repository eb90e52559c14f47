/*
 * Two selection modes: Window and Crossing.
 */
namespace PelteMex.AppManager;

public enum SelectionType
{
	Window,
	Crossing
}
