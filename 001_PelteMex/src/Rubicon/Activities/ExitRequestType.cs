/*
 * Kinds of exit request, from leaving a run to exiting the app.
 */
namespace PelteMex.Rubicon.Activities;

public enum ExitRequestType
{
	TryExitRun,
	ExitApp,
	ExitAppAlwaysExit
}
