using OpenTelemetry;
using OpenTelemetry.Logs;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Writes what <see cref="TelemetryContext"/> currently holds onto every log record as the item leaves,
/// which is what makes the label describe the moment the event happened rather than the moment the
/// object behind the call site had been built.
/// </summary>
internal sealed class TelemetryContextLogProcessor : BaseProcessor<LogRecord>
{
    private readonly TelemetryContext context;
    private readonly string deviceModel;
    private readonly string osVersion;

    public TelemetryContextLogProcessor(TelemetryContext context, string deviceModel, string osVersion)
    {
        this.context = context;
        this.deviceModel = deviceModel;
        this.osVersion = osVersion;
    }

    /// <summary>
    /// Runs at the end of each record, so the user and session are the ones current when the record
    /// is emitted.
    /// </summary>
    public override void OnEnd(LogRecord data)
    {
        // The existing attributes are copied into a new list, because the record's list may be
        // read-only.
        var attributes = data.Attributes == null
            ? new List<KeyValuePair<string, object?>>(4)
            : new List<KeyValuePair<string, object?>>(data.Attributes);

        // Stamped here rather than through logger scopes or the activity, because the traces and logs
        // of one operation start on different threads and scopes belong to the thread that opened them.
        if (context.UserId is { } userId)
            attributes.Add(new KeyValuePair<string, object?>("enduser.pseudo.id", userId));

        attributes.Add(new KeyValuePair<string, object?>("microsoft.session.id", context.SessionId));
        attributes.Add(new KeyValuePair<string, object?>("ai.device.model", deviceModel));
        attributes.Add(new KeyValuePair<string, object?>("ai.device.osVersion", osVersion));

        data.Attributes = attributes;
    }
}
