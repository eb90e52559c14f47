/*
 * Logging helpers that serialize values to JSON with ToJson and pass them as message arguments at
 * Debug or Trace level. Each helper first checks whether its level is enabled and returns early if
 * not, so the cost of serializing is paid only when the message will actually be written.
 */
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Utils.Extensions;

public static class LoggerExtensions
{
    public static void LogDebugWithValueToJsonObject<T>(this ILogger logger, string message, T value)
    {
        if(!logger.IsEnabled(LogLevel.Debug))
            return;
        
        // The single JSON string becomes the argument for the message's placeholder.
        logger.LogDebug(message, value.ToJson());
    }
    
    public static void LogDebugWithValuesToJsonObjects(this ILogger logger, string message, params IEnumerable<object> values)
    {
        if(!logger.IsEnabled(LogLevel.Debug))
            return;
        
        // Null values stay null rather than being serialized. The array is passed as the message
        // arguments, filling placeholders in order.
        var valuesArray = values.Select(x => x?.ToJson()).ToArray();
        
        logger.LogDebug(message, valuesArray);
    }

    public static void LogTraceWithValueToJsonObject<T>(this ILogger logger, string message, T value)
    {
        if(!logger.IsEnabled(LogLevel.Trace))
            return;
        
        logger.LogTrace(message, value.ToJson());
    }
    
    public static void LogTraceWithValuesToJsonObjects(this ILogger logger, string message, params IEnumerable<object> values)
    {
        if(!logger.IsEnabled(LogLevel.Trace))
            return;
        
        // Works the same way as the Debug variant, but at Trace level.
        var valuesArray = values.Select(x => x?.ToJson()).ToArray();
        
        logger.LogTrace(message, valuesArray);
    }
}
