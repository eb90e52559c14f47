using Microsoft.Extensions.Logging;
using System;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// Adapts RegionInteraction's <see cref="ILog"/> onto this app's
    /// <see cref="ILogger"/>, so region-interaction messages go to the same
    /// logging as the rest of the app.
    /// </summary>
    internal sealed class GazeLoggerAdapter : ILog
    {
        private readonly ILogger _logger;

        public GazeLoggerAdapter(ILogger logger)
        {
            _logger = logger;
        }

        public void Debug(string message) => _logger?.LogDebug("GAZE: {Message}", message);

        public void Trace(string message) => _logger?.LogTrace("GAZE: {Message}", message);

        public void Info(string message) => _logger?.LogInformation("GAZE: {Message}", message);

        /// <summary>
        /// Exceptions are passed to the logger as real exceptions, not folded into the message
        /// text, so their stack traces are kept.
        /// </summary>
        public void Warn(string message, Exception ex = null) => _logger?.LogWarning(ex, "GAZE: {Message}", message);

        public void Error(string message, Exception ex = null) => _logger?.LogError(ex, "GAZE: {Message}", message);

        public void Fatal(string message, Exception ex = null) => _logger?.LogCritical(ex, "GAZE: {Message}", message);
    }
}
