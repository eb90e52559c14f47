using System.Text.Json;
using Common.NetStandard;
using Microsoft.Extensions.Logging;

namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Custom events sent through the log pipeline to Application Insights.
/// </summary>
public sealed class ApplicationInsightsCustomEvents
{
    /// <summary>
    /// Built from nameof, so renaming these namespaces changes the category that the filters allow
    /// through at Information.
    /// </summary>
    public const string CategoryName = $"{nameof(Boardmaker)}.{nameof(InteropServices)}.{nameof(Telemetry)}.CustomEvents";

    private readonly ILogger _logger;

    // The value cannot change while the process runs, so it is read once when first needed.
    private readonly Lazy<string> _totalMemoryMb;

    // Free memory moves on its own, so a read at startup would be a lie by the time it mattered.
    private readonly RefreshingLazy<string> _availableMemoryMb;

    public ApplicationInsightsCustomEvents(ILoggerFactory loggerFactory, IDeviceMemoryProvider deviceMemoryProvider)
    {
        _logger = loggerFactory.CreateLogger(CategoryName);
        _totalMemoryMb = new Lazy<string>(() =>
            ReadMemory(() => deviceMemoryProvider.TotalPhysicalMemoryMb, loggerFactory));
        _availableMemoryMb = new RefreshingLazy<string>(() =>
                ReadMemory(() => deviceMemoryProvider.AvailableMemoryMb, loggerFactory),
            TimeSpan.FromSeconds(15));
    }

    public void TrackEvent(string name, IReadOnlyDictionary<string, string> properties)
    {
        // CPU architecture and operating system version are facts about the device the app is
        // running on. Recording them with every event lets crashes and slow operations be
        // grouped by the machine they happened on.
        var all = new Dictionary<string, object?>
        {
            ["CPU Architecture"] = TelemetryDeviceInfo.CpuArchitecture,
            ["OS Description"] = TelemetryDeviceInfo.OsDescription,
            ["RAM MB"] = _totalMemoryMb.Value,
            // Read when the event is recorded, not once per process - the amount already used changes during a session.
            ["Available RAM MB"] = _availableMemoryMb.Value
        };
        // Caller properties are copied after the device facts, so a caller key with the same name
        // replaces the device value.
        foreach (var (key, value) in properties)
            all[key] = value;

        // Set last, so a caller property with this key cannot change the event name the exporter
        // reads.
        all["microsoft.custom_event.name"] = name;
        // The formatter returns only the name, so the message is the event name and the properties
        // travel as attributes.
        _logger.Log(LogLevel.Information, default, new CustomEventState(name, [.. all]),
            null, (state, _) => state.Name);
    }

    /// <summary>
    /// Memory availability is platform-specific and unavailable on some machines. Telemetry must never
    /// thrown because of a diagnostic event , so failures results in "0"
    /// </summary>
    private static string ReadMemory(Func<long> read, ILoggerFactory loggerFactory)
    {
        try
        {
            return read().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            loggerFactory.CreateLogger<ApplicationInsightsCustomEvents>()
                .LogWarning(e, "Failed to read device memory for custom event properties.");
            // "0" keeps the property present with a numeric form, so events stay comparable when a
            // read fails.
            return "0";
        }
    }

    /// <summary>
    /// Caches a read for at most the given age. The lock makes concurrent callers share one read
    /// instead of each reading.
    /// </summary>
    private sealed class RefreshingLazy<T>
    {
        private readonly Func<T> _read;
        private readonly TimeSpan _maxAge;
        private readonly Lock _lock = new();
        private T _value = default!;
        /// <summary>
        /// MinValue makes the first access always read.
        /// </summary>
        private DateTime _readAt = DateTime.MinValue;

        public RefreshingLazy(Func<T> read, TimeSpan maxAge)
        {
            _read = read;
            _maxAge = maxAge;
        }

        public T Value
        {
            get
            {
                using var _ = _lock.EnterScope();
                // With a 15-second age, a read at 0 s is reused until 15 s inclusive and refreshed
                // on the next call after that.
                if (DateTime.UtcNow - _readAt <= _maxAge)
                    return _value;

                _value = _read();
                _readAt = DateTime.UtcNow;
                return _value;
            }
        }
    }

    /// <summary>
    /// The state of a custom event log record. Its attributes carry the event's properties and the
    /// <c>microsoft.custom_event.name</c> attribute, and its message is the event name.
    /// </summary>
    private sealed class CustomEventState(string name, List<KeyValuePair<string, object?>> attributes)
    : IReadOnlyList<KeyValuePair<string, object?>>
    {
        public string Name { get; } = name;

        public KeyValuePair<string, object?> this[int index] => attributes[index];
        public int Count => attributes.Count;

        public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => attributes.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
