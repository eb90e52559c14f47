/*
 * Holds an online flag that callers can set, with a change event.
 */
using System;

namespace PelteMex.Rubicon.OnlineStatus
{
	public interface IOnlineStatusService
    {
		bool IsOnline { get; }
		event EventHandler<OnlineStatusChangedEventArgs>? OnlineStatusChanged;
		void SetOnlineStatus(bool isOnline);
    }
}
