using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.Net.WebSockets;

namespace PelteMex.Rubicon.Bmo.SignalR;

/// <summary>
/// Owns one Hub connection, its event wiring, and its resiliency state: when
/// the connection drops, server push stops, so every recovery path ends in
/// a fresh Subscribe on the new connection.
/// </summary>
internal sealed partial class SignalRConnection : IAsyncDisposable
{
	/// <summary>
	/// Delays before each Subscribe attempt that follows a failed one. After these attempts the
	/// series gives up; the next connect trigger starts a new series.
	/// </summary>
	private static readonly TimeSpan[] SubscribeRetryDelays =
	{
		TimeSpan.FromSeconds(1),
		TimeSpan.FromSeconds(2),
		TimeSpan.FromSeconds(4),
	};

	/// <summary>
	/// Cancelled first in DisposeAsync. Every transport start, Subscribe call and backoff delay
	/// observes it, so a pending retry series stops instead of invoking the hub again.
	/// </summary>
	private readonly CancellationTokenSource _cts = new();
	/// <summary>Serializes connection start so its watchdog, resume, and reconnect triggers cannot overlap.</summary>
	private readonly SemaphoreSlim _startGate = new(1, 1);
	/// <summary>Guards <see cref="_retryTask"/>: at most one retry series runs per connection.</summary>
	private readonly object _retryLock = new();
	private readonly HubConnection _hubConnection;
	private readonly Session.BmoSessionUser _user;
	private readonly SignalRMessageParser _messageParser;
	private readonly ILogger _logger;
	/// <summary>Waits out one backoff delay; defaults to <see cref="Task.Delay(TimeSpan, CancellationToken)"/>.</summary>
	private readonly Func<TimeSpan, CancellationToken, Task> _retryDelay;
	/// <summary>Reports the hub-connection state; defaults to the live <see cref="HubConnection.State"/>.</summary>
	private readonly Func<HubConnectionState> _state;
	/// <summary>Tracks the current retry series, the one await site the disposal drains; guarded by <see cref="_retryLock"/>.</summary>
	private Task _retryTask;
	/// <summary>
	/// Volatile because the hub event handlers and the retry task write it, and callers read it
	/// without taking a lock.
	/// </summary>
	private volatile bool _isSubscribed;
	/// <summary>Trigger label for the subscribe log lines.</summary>
	private volatile string _startCause = "unknown";

	public event EventHandler<OnlineFilesChangedEventArgs> OnlineFilesChanged;
	public event EventHandler<UploadCompletedEventArgs> UploadCompleted;
	public event EventHandler<PushSubscriptionChangedEventArgs> SubscriptionStateChanged;

	internal SignalRConnection(
		HubConnection hubConnection,
		Session.BmoSessionUser user,
		SignalRMessageParser messageParser,
		ILogger logger,
		Func<TimeSpan, CancellationToken, Task> retryDelay = null,
		Func<HubConnectionState> state = null)
	{
		_hubConnection = hubConnection;
		_user = user;
		_messageParser = messageParser;
		_logger = logger;
		// Task.Delay throws OperationCanceledException on cancellation, which the retry loop
		// treats as a stop signal.
		_retryDelay = retryDelay ?? Task.Delay;
		_state = state ?? (() => hubConnection.State);

		_hubConnection.Closed += HandleClosed;
		_hubConnection.Reconnecting += HandleReconnecting;
		_hubConnection.Reconnected += HandleReconnected;
		_hubConnection.On<OnlineFilesChangedEnvelopeDto>(
			"onlineFilesChanged",
			HandleOnlineChangeMessage);
		_hubConnection.On<UploadCompletedMessageDto>(
			"uploadCompleted",
			HandleUploadCompleteMessage);
	}

	/// <summary>
	/// Compares BmoId only, even though Subscribe sends SsoId.
	/// </summary>
	internal bool IsFor(Session.BmoSessionUser user) => _user.BmoId == user.BmoId;
	internal bool IsSubscribed => _isSubscribed;
	/// <summary>The Subscribe retry series after a failed attempt; null when nothing is pending.</summary>
	internal Task PendingSubscribeRetry => _retryTask;

	/// <summary>
	/// True when the transport is gone or the connection is up while unsubscribed; a connection
	/// that is starting or reconnecting is left alone.
	/// </summary>
	internal bool IsAbandoned => _state() switch
	{
		HubConnectionState.Disconnected => true,
		HubConnectionState.Connected => !_isSubscribed,
		_ => false,
	};

	/// <summary>
	/// Establishes the Hub's transport (a no-op while it is starting or reconnecting) and subscribes.
	/// A failed Subscribe is retried in the background, so the retry never delays the caller.
	/// </summary>
	internal async Task StartAsync(string cause)
	{
		// Fast path before the gate. While the hub is connecting or reconnecting, the running
		// start or the Reconnected handler will subscribe, so this trigger returns without
		// queuing.
		switch (_state())
		{
			case HubConnectionState.Connecting:
			case HubConnectionState.Reconnecting:
			{
				return;
			}
		}

		// Waits on the disposal token, so a trigger queued behind a running start throws
		// OperationCanceledException once disposal begins.
		await _startGate.WaitAsync(_cts.Token).ConfigureAwait(false);
		try
		{
			// Re-read under the gate: a concurrent trigger may have started the transport while
			// this one waited its turn.
			switch (_state())
			{
				case HubConnectionState.Connecting:
				case HubConnectionState.Reconnecting:
				{
					return;
				}
			}
			// Set before the transport starts so a failed Subscribe is logged under this trigger's
			// cause.
			_startCause = cause;
			// A connection that is Connected but unsubscribed, for example after a retry series
			// gave up, only subscribes again.
			if (_state() != HubConnectionState.Connected)
			{
				await _hubConnection.StartAsync(_cts.Token).ConfigureAwait(false);
			}
			// Returns after one attempt. Any retry series it starts runs outside the gate, so the
			// next trigger is not held up by backoff.
			await SubscribeAsync().ConfigureAwait(false);
		}
		finally
		{
			_startGate.Release();
		}
	}

	public async ValueTask DisposeAsync()
	{
		// Cancels before unhooking so an in-flight Subscribe or backoff delay ends early instead
		// of stalling the drain below.
		await _cts.CancelAsync().ConfigureAwait(false);
		_hubConnection.Closed -= HandleClosed;
		_hubConnection.Reconnecting -= HandleReconnecting;
		_hubConnection.Reconnected -= HandleReconnected;
		// Handlers registered with On() are not cleared by disposal; removing a method that was
		// never registered is a safe no-op.
		_hubConnection.Remove("onlineFilesChanged");
		_hubConnection.Remove("uploadCompleted");
		_hubConnection.Remove("updateNotificationCount");
		// Drain the retry series before stopping the hub, since it calls into the hub connection.
		// The field is read under the lock because both writers hold it there.
		await BackgroundTask.DrainAsync(_retryLock, () => _retryTask, "The subscribe retry", _logger)
			.ConfigureAwait(false);
		SubscriptionStateChanged = null;
		await BackgroundTask.DrainAsync(StopAndDisposeHubAsync(), "The hub stop", _logger).ConfigureAwait(false);
	}

	private async Task StopAndDisposeHubAsync()
	{
		await _hubConnection.StopAsync().ConfigureAwait(false);
		await _hubConnection.DisposeAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// Subscribes once; after a failure, starts a background retry series with bounded backoff
	/// unless one is already running.
	/// </summary>
	private async Task SubscribeAsync()
	{
		// Already subscribed means no second Subscribe is sent when a trigger repeats on a live
		// connection.
		if (_isSubscribed || await TrySubscribeAsync().ConfigureAwait(false))
		{
			return;
		}

		lock (_retryLock)
		{
			// Start a new series only when none exists or the previous one has completed.
			if (_retryTask?.IsCompleted != false)
			{
				// Not awaited by the caller. The series ends through its own checks of _cts rather
				// than a start token.
				_retryTask = Task.Run(RetrySubscribeAsync, CancellationToken.None);
			}
		}
	}

	private async Task RetrySubscribeAsync()
	{
		// Three delays give three retries after the first failure, waiting 1 s, 2 s and 4 s (7 s
		// in total).
		foreach (var delay in SubscribeRetryDelays)
		{
			try
			{
				await _retryDelay(delay, _cts.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				return;
			}
			// Another path can subscribe while the series sleeps; bail before another call.
			if (_isSubscribed || _cts.IsCancellationRequested)
			{
				return;
			}
			// The transport can drop mid-series; the next connect trigger subscribes again.
			if (_state() != HubConnectionState.Connected)
			{
				return;
			}
			if (await TrySubscribeAsync().ConfigureAwait(false))
			{
				return;
			}
		}

		// Reports 3 + 1 = 4 attempts, counting the initial one made in SubscribeAsync.
		LogSubscribeGaveUp(SubscribeRetryDelays.Length + 1, _startCause);
	}

	private async Task<bool> TrySubscribeAsync()
	{
		try
		{
			await _hubConnection.InvokeAsync(
				"Subscribe",
				_user.SsoId,
				_cts.Token)
				.ConfigureAwait(false);
			// Only success sets the flag. After a failure it stays false, so IsAbandoned reports
			// the connection while it is Connected.
			SetSubscribed(true);
			return true;
		}
		catch (Exception exception) when (!_cts.IsCancellationRequested)
		{
			// Reached only while not cancelled. Errors raised once disposal begins go to the
			// silent catch below.
			LogSubscribeAttemptFailed(exception, _startCause, _hubConnection.ConnectionId ?? "<null>");
			return false;
		}
		catch
		{
			// cancellation or disposal raced; nothing to record
			return false;
		}
	}

	private void SetSubscribed(bool isSubscribed)
	{
		// Repeated calls with the same value are dropped, so SubscriptionStateChanged fires only
		// on a real change.
		if (_isSubscribed == isSubscribed)
		{
			return;
		}

		_isSubscribed = isSubscribed;
		if (isSubscribed)
		{
			LogPushPathActive(_startCause, _hubConnection.ConnectionId ?? "<null>");
		}
		SubscriptionStateChanged?.Invoke(this, new PushSubscriptionChangedEventArgs
		{
			IsPushActive = isSubscribed,
		});
	}

	private void HandleOnlineChangeMessage(OnlineFilesChangedEnvelopeDto envelope)
	{
		LogReceivedSignalRNotification("onlineFilesChanged");
		var args = _messageParser.ParseFilesChanged(envelope);
		// A null from the parser drops the message without raising the event.
		if (args != null)
		{
			OnlineFilesChanged?.Invoke(this, args);
		}
	}

	private void HandleUploadCompleteMessage(UploadCompletedMessageDto payload)
	{
		LogReceivedSignalRNotification("uploadCompleted");
		var args = _messageParser.ParseUploadCompleted(payload);
		if (args != null)
		{
			UploadCompleted?.Invoke(this, args);
		}
	}

	private Task HandleClosed(Exception error)
	{
		// Both Closed and Reconnecting clear the flag, because the subscription does not outlive
		// the transport.
		SetSubscribed(false);
		if (error == null)
		{
			// An intentional stop.
			LogConnectionStatus("closed", _hubConnection.ConnectionId ?? "<null>");
		}
		else
		{
			// Automatic reconnect gave up; the watchdog takes over.
			_logger.LogWarning(error, "SignalR Hub connection closed after automatic reconnect retries were exhausted. The watchdog reconnects while the device is online.");
		}
		return Task.CompletedTask;
	}

	private Task HandleReconnecting(Exception error)
	{
		SetSubscribed(false);
		LogConnectionStatus("reconnecting", _hubConnection.ConnectionId ?? "<null>");
		return Task.CompletedTask;
	}

	private async Task HandleReconnected(string connectionId)
	{
		// The new transport carries no subscription, so refresh and subscribe again.
		LogConnectionStatus("reconnected", connectionId ?? "<null>");
		// Synthetic refresh of sync state.
		OnlineFilesChanged?.Invoke(this, new OnlineFilesChangedEventArgs
		{
			MessageType = "reconnected",
			ChangedAtUtc = DateTime.UtcNow,
		});
		// Forces SubscribeAsync past its already-subscribed check; a flag set for the old
		// transport does not hold on the new one.
		SetSubscribed(false);
		_startCause = "reconnect";
		await SubscribeAsync().ConfigureAwait(false);
	}

	#region Logger Methods

	[LoggerMessage(
		Level = LogLevel.Trace,
		Message = "Received SignalR notification. Method={Method}.")]
	private partial void LogReceivedSignalRNotification(string method);

	[LoggerMessage(
		Level = LogLevel.Information,
		Message = "SignalR push path is active; subscribed to user notifications. Cause={Cause}. ConnectionId={ConnectionId}.")]
	private partial void LogPushPathActive(string cause, string connectionId);

	[LoggerMessage(
		Level = LogLevel.Warning,
		Message = "Failed to subscribe to user notifications; retrying. Cause={Cause}. ConnectionId={ConnectionId}.")]
	private partial void LogSubscribeAttemptFailed(Exception exception, string cause, string connectionId);

	[LoggerMessage(
		Level = LogLevel.Error,
		Message = "Gave up subscribing to user notifications after {Attempts} attempts. Cause={Cause}. This connection receives no pushes until the next connect trigger; the sync backstop still applies.")]
	private partial void LogSubscribeGaveUp(int attempts, string cause);

	[LoggerMessage(
		Level = LogLevel.Information,
		Message = "SignalR Hub connection {Status}. ConnectionId: {ConnectionId}")]
	private partial void LogConnectionStatus(string status, string connectionId);

	#endregion Logger Methods
}
