namespace Boardmaker.InteropServices.Telemetry.ApplicationInsights;

/// <summary>
/// Where telemetry for one account is sent. The endpoint is part of the account rather than part of
/// the program, because a school or organisation can run its own ingestion service and the same build
/// be used by everyone. Published with each diagnostics settings response and stored per account.
/// </summary>
public sealed record ApplicationInsightsEndpoint(string InstrumentationKey, string IngestionEndpoint)
{
    /// <summary>
    /// The host being sent to, for settings an administrator can inspect rather than send onward.
    /// </summary>
    public string IngestionHost => new Uri(IngestionEndpoint).Host;

    public string ToConnectionString() =>
        $"InstrumentationKey={InstrumentationKey};IngestionEndpoint={IngestionEndpoint}";

    /// <summary>
    /// Parses an Application Insights connection string without building a client, so a bad value from
    /// the settings endpoint is rejected before it can replace a working one. Returns null rather than
    /// throwing because the value comes from the network and must not be able to stop the app.
    /// </summary>
    public static ApplicationInsightsEndpoint? TryParse(string connectionString) =>
        TryParse(connectionString, out _);

    public static ApplicationInsightsEndpoint? TryParse(string connectionString, out string? problem)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            problem = "The connection string is empty.";
            return null;
        }

        string? instrumentationKey = null;
        string? ingestionEndpoint = null;
        // Entries are trimmed and empty segments are ignored, so "a=1;;b=2" and "a=1; b=2" parse
        // the same. When a key repeats, the last occurrence wins.
        foreach (var setting in connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separator = setting.IndexOf('=');
            // A segment with no '=' or with an empty name is skipped rather than rejected.
            if (separator <= 0)
                continue;

            var name = setting[..separator].Trim();
            var value = setting[(separator + 1)..].Trim();
            if (name.Equals("InstrumentationKey", StringComparison.OrdinalIgnoreCase))
                instrumentationKey = value;
            else if (name.Equals("IngestionEndpoint", StringComparison.OrdinalIgnoreCase))
                ingestionEndpoint = value;
        }

        // The key is normalised to the hyphenated "D" form, so differently formatted GUIDs compare
        // equal.
        if (!Guid.TryParse(instrumentationKey, out var key))
        {
            problem = "InstrumentationKey is missing or is not a GUID.";
            return null;
        }

        if (string.IsNullOrEmpty(ingestionEndpoint))
        {
            problem = "IngestionEndpoint is missing.";
            return null;
        }

        // Telemetry leaves the device, so a plain-text or odd-schemed destination is refused here
        // rather than being sent to. Credentials are refused for the same reason a password is never
        // carried in a URL: it would be logged, cached and pasted.
        if (!Uri.TryCreate(ingestionEndpoint, UriKind.Absolute, out var endpoint)
            || endpoint.Scheme != Uri.UriSchemeHttps
            || endpoint.UserInfo.Length > 0
            || endpoint.Query.Length > 0 || endpoint.Fragment.Length > 0)
        {
            problem = "IngestionEndpoint is not an HTTPS address without credentials, query or fragment.";
            return null;
        }

        problem = null;
        // AbsoluteUri is stored in its canonical form, so IngestionHost and the connection string
        // rebuilt later agree with what was validated.
        return new ApplicationInsightsEndpoint(key.ToString("D"), endpoint.AbsoluteUri);
    }
}
