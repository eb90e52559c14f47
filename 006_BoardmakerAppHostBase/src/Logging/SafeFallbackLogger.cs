/*
 * Logging helpers that never throw: each one wraps an NLog call in TryLog, which writes the
 * fallback message to the console if the call fails.
 */
using NLog;
using System;

namespace Boardmaker.AppHostBase.Logging
{
    public static class SafeFallbackLogger
    {
        public static void TryLogDebug(string message)
        {
            TryLog(logger => logger.Debug(message), message);
        }

        public static void TryLogWarning(string message)
        {
            TryLog(logger => logger.Warn(message), message);
        }

        public static void TryLogError(Exception ex, string message)
        {
            TryLog(logger => logger.Error(ex, message), message);
        }

        public static void TryLog(Action<Logger> logAction, string fallbackMessage)
        {
            try
            {
                // Because the call is made from within this class, the logger is named after
                // SafeFallbackLogger rather than the caller.
                logAction(LogManager.GetCurrentClassLogger());
            }
            catch
            {
                // Only the message text reaches the console; any exception details are lost.
                Console.WriteLine($"SafeFallbackLogger failed to log: {fallbackMessage}");
            }
        }
    }
}
