namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Selects the Application Insights endpoint telemetry is sent to, alongside the
/// application fallback, switching between them on request.
/// </summary>
public sealed class TelemetryEndpoints {
	private ApplicationInsightsEndpoint? _fallback;
	private ITelemetryEndpointStore? _store;
	/// <summary>
	/// Volatile so Current can be read without taking the gate.
	/// </summary>
	private volatile Selection? _current;
	private readonly Lock _gate = new();

	/// <summary>The endpoint currently selected.</summary>
	public ApplicationInsightsEndpoint? Current => _current?.Endpoint;

	/// <summary>
	/// Sets the application fallback and the store holding the persisted selection,
	/// and selects whatever was last stored.
	/// </summary>
	/// <remarks>
	/// Called once at startup, before any endpoint is used.
	/// </remarks>
	public void Configure(ApplicationInsightsEndpoint? fallback, ITelemetryEndpointStore? store) {
		using Lock.Scope _ = _gate.EnterScope();
		_fallback = fallback;
		_store = store;
		// A stored value that can't be parsed falls back to the application endpoint, which may
		// itself be null.
		_current = new Selection(ApplicationInsightsEndpoint.TryParse(Load(store)) ?? fallback);
	}

	/// <summary>
	/// Selects an endpoint, falling back to the application endpoint when none is given.
	/// </summary>
	/// <remarks>
	/// When an endpoint that telemetry was already sent to is swapped out,
	/// <paramref name="onLeaving"/> runs before the swap and <paramref name="onEntered"/> after it,
	/// each with the endpoint being left and the endpoint entered.
	/// This allows any buffered telemetry to be sent to the endpoints correctly,
	/// and the application to be restarted if needed before using the new one.
	///
	/// The choice is persisted when it changes, so it is in place from the start of the
	/// next run.
	/// </remarks>
	public void Select(ApplicationInsightsEndpoint? endpoint, Action<ApplicationInsightsEndpoint, ApplicationInsightsEndpoint> onLeaving, Action<ApplicationInsightsEndpoint, ApplicationInsightsEndpoint> onEntered) {
		ApplicationInsightsEndpoint? next;

		using (Lock.Scope _ = _gate.EnterScope()) {
			Selection? current = _current;
			// Nothing is selected before Configure or without a fallback, so requests made then
			// are dropped.
			if (current is null || _fallback is null) {
				return;
			}

			next = endpoint ?? _fallback;
			// Reselecting the current endpoint neither runs the callbacks nor saves.
			if (next == current.Endpoint) {
				return;
			}

			// The callbacks only run when telemetry may already have been sent to the endpoint
			// being left.
			bool leaving = current.IsUsed;
			if (leaving) {
				onLeaving(current.Endpoint, next);
			}

			// A new Selection starts unused, so the entered endpoint counts as used only after
			// telemetry is sent to it.
			_current = new Selection(next);

			if (leaving) {
				onEntered(current.Endpoint, next);
			}
		}

		// Saving happens outside the gate, so a slow store doesn't hold up Use on the telemetry
		// path.
		Save(_store, next);
	}

	/// <summary>
	/// Reads the persisted selection, giving nothing when there is none or it can't be read.
	/// </summary>
	/// <remarks>
	/// A corrupt or unreadable file must not keep the application from running, and anything
	/// the store throws wraps caller code, so it is contained here.
	/// </remarks>
	private static string? Load(ITelemetryEndpointStore? store) {
		try {
			return store?.Load();
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Persists the selection, ignoring anything that goes wrong.
	/// </summary>
	/// <remarks>
	/// An unpersisted selection is only a change that doesn't survive a restart,
	/// which doesn't justify faulting whatever is selecting, and anything the store throws
	/// wraps caller code, so it is contained here.
	/// </remarks>
	private static void Save(ITelemetryEndpointStore? store, ApplicationInsightsEndpoint endpoint) {
		try {
			store?.Save(endpoint.ToConnectionString());
		} catch {
		}
	}

	/// <summary>
	/// The endpoint currently selected, and whether any telemetry has been sent to it.
	/// </summary>
	private sealed class Selection(ApplicationInsightsEndpoint endpoint) {
		public ApplicationInsightsEndpoint Endpoint { get; } = endpoint;

		/// <summary>
		/// Whether telemetry has been sent to <see cref="Endpoint"/>.
		/// Read and written under the gate in <see cref="TelemetryEndpoints"/>.
		/// </summary>
		public bool IsUsed { get; set; }
	}

	/// <summary>
	/// The endpoints shared by the whole application.
	///
	/// There is one per application rather than one per component, so selecting an endpoint
	/// makes every component send to it together.
	/// </summary>
	public static TelemetryEndpoints Shared { get; } = new();

	/// <summary>
	/// Gives the endpoint currently selected and records that it has been used,
	/// so changing endpoints knows telemetry may have been sent to the one being left.
	/// </summary>
	/// <remarks>
	/// Internal rather than public because "used" should mean telemetry was actually sent to the endpoint.
	/// </remarks>
	internal ApplicationInsightsEndpoint? Use() {
		using Lock.Scope _ = _gate.EnterScope();
		Selection? current = _current;
		if (current is null) {
			return null;
		}

		// Set under the gate so Select, which reads it under the same gate, can't miss a use.
		current.IsUsed = true;
		return current.Endpoint;
	}
}
