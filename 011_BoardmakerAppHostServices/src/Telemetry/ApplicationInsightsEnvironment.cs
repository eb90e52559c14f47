using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Telemetry;

/// <summary>
/// Values are compile-time constants, so changing them needs a rebuild.
/// </summary>
internal static class ApplicationInsightsEnvironment
{
        // Fallback Application Insights connection string.
        public const string FallbackConnectionString = "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=https://telemetry.example/";

        // Resource/tag for filtering logs in the AI Logs view.
        public const string Resource = "production";

        // Minimum log level forwarded to AI.
        public const LogLevel MinimumLevel = LogLevel.Warning;
}
