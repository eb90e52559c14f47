using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Bmo.Session;

namespace PelteMex.Rubicon.Bmo.SignalR;

/// <summary>
/// Owns the push (SignalR) transport for FileSync:
/// connects to the notifications hub with the signed-in user's access token,
/// surfaces lifecycle and content notifications as events.
/// </summary>
public interface ISignalRClient
{
	/// <summary>
	/// Raised when the socket connects (after a successful connection or in-place reconnect) or disconnects.
	/// </summary>
	event EventHandler<PushSubscriptionChangedEventArgs>? PushSubscriptionChanged;

	/// <summary>
	/// Raised when the online state of files and directories have changed in a way that would require a
	/// structural refresh on the client, meaning moved/renamed/deleted files and directories as well as
	/// any new files or directories that were created.
	/// </summary>
	event EventHandler<OnlineFilesChangedEventArgs>? OnlineFilesChanged;

	/// <summary>
	/// Raised when the server reports the completion status for a previously-uploaded file.
	/// </summary>
	event EventHandler<UploadCompletedEventArgs>? UploadCompleted;

	/// <summary>
	/// Did the hub connection or retry logic land us in a push-active (Connected) state?
	/// </summary>
	bool IsPushActive { get; }
	
	/// <summary>
	/// Initiate connection to the SignalR hub.
	/// </summary>
	/// <param name="user">BMO user to authenticate with.</param>
	/// <param name="cause">Description of the circumstances of this call.</param>
	Task TryConnect(BmoSessionUser user, string cause);

	/// <summary>
	/// Disconnect from the SignalR hub and tidies up timers, flags, etc. used by the retry logic.
	/// </summary>
	Task TryDisconnect();
}
