using System;

namespace PelteMex.Rubicon.Infrastructure;

/// <summary>Reports whether an access token is cached and raises change notifications.</summary>
public interface IAccessTokenStatus
{
	/// <summary>
	/// Reports whether a token is cached. The event fires when this changes.
	/// </summary>
	bool HasAccessToken { get; }

	event EventHandler AccessTokenAvailabilityChanged;
}
