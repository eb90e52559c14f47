using System;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;

namespace PelteMex.Rubicon.Bmo.Session;

/// <summary>
/// Session lifecycle for the online account. The two Notify methods start and end the session work.
/// </summary>
public interface IBmoSessionService
{
	bool IsSessionActive { get; }
	BmoSessionUser? CurrentUser { get; }
	/// <summary>
	/// Separate from IsSessionActive, so a session can exist without an access token.
	/// </summary>
	bool HasAccessToken { get; }

	event EventHandler<BmoSessionChangedEventArgs> SessionChanged;

	/// <summary>
	/// Called by AccountLinkHandlerLogic when it receives the user ID, access token, and refresh token from the server.
	/// Runs PMO2.0's session-start tasks (cache raw files, license check, sync resume) as needed.
	/// </summary>
	void NotifySessionStarted(BmoSessionUser user);

	/// <summary>
	/// Called when the buildint software logs out (or is closed).
	/// Runs PMO2.0's session-end tasks (signalR disconnect, session data removal)
	/// </summary>
	void NotifySessionEnded();
}
