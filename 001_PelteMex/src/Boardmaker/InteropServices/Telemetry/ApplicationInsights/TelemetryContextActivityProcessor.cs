using System.Diagnostics;
using OpenTelemetry;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Stamps Application Insights context onto every activity.
/// Activities carry custom dimensions, not <see cref="TelemetryContext"/>,
/// so this copies the user id, session id and device details up onto them.
/// </summary>
internal sealed class TelemetryContextActivityProcessor : BaseProcessor<Activity> {
	private readonly TelemetryContext context;
	private readonly string deviceModel;
	private readonly string osVersion;

	public TelemetryContextActivityProcessor(TelemetryContext context, string deviceModel, string osVersion) {
		this.context = context;
		this.deviceModel = deviceModel;
		this.osVersion = osVersion;
	}

	/// <summary>
	/// Runs when the activity ends, so the user id read here is whichever is set at that moment,
	/// not when the activity started.
	/// </summary>
	public override void OnEnd(Activity data) {
		string? userId = context.UserId;
		// No user tag is written until a user id is known; session and device tags are always
		// written.
		if (userId is not null) {
			data.SetTag("enduser.pseudo.id", userId);
		}

		data.SetTag("microsoft.session.id", context.SessionId);
		data.SetTag("ai.device.model", deviceModel);
		data.SetTag("ai.device.osVersion", osVersion);
	}
}
