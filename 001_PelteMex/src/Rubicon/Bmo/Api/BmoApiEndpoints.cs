/*
 * Relative paths for the BMO API: user, notification hub, folders and activities.
 */
namespace PelteMex.Rubicon.Bmo.Api
{
	public static class BmoApiEndpoints
	{
		public const string User = "api/me";
		public const string SignalR = "notifications";
		public const string Folders = "api/folders";
		public const string Activities = "api/activities";
	}
}
