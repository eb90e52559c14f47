/*
 * Acts as the single fan-out point for unhandled exceptions. RaiseUnhandledException fires a
 * static event. Initialize subscribes a handler that logs through the supplied delegate, or
 * SafeFallbackLogger.TryLogError, and starts an append to UnhandledExceptionLog.txt without
 * waiting for it. Initialize must run first: until then there is no subscriber and no file path.
 * File writes go through a one-slot semaphore so they run one at a time.
 */
using Boardmaker.AppHostBase.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Boardmaker.AppHostBase.ExceptionHandling;

public static class UnhandledExceptionLogger
{
    private static string? UnhandledLogFile;
    private static bool Initialized;

    /// <summary>
    /// Admits one writer at a time, so concurrent reports append whole lines rather than contending
    /// for the file.
    /// </summary>
    static readonly SemaphoreSlim Semaphore = new(1, 1);

    public static event UnhandledExceptionEventHandler? UnhandledException;

    public static void Initialize(string logsPath, Action<Exception, string>? logError = null)
    {
        if (Initialized)
        {
            return;
        }

        UnhandledLogFile = Path.Combine(logsPath, "UnhandledExceptionLog.txt");

        UnhandledException += (_, args) =>
        {
            var exception = args.ExceptionObject as Exception;

            (logError ?? SafeFallbackLogger.TryLogError)(exception!, "Unhandled exception.");
            // Not awaited, so the handler returns before the file write finishes.
            _ = LogUnhandledExceptionToFileAsync(exception);
        };

        Initialized = true;
    }

    public static void RaiseUnhandledException(object? sender, Exception exception, bool isTerminating = true)
    {
        UnhandledException?.Invoke(sender ?? "unknown sender", new UnhandledExceptionEventArgs(exception, isTerminating));
    }

    public static async Task LogUnhandledExceptionToFileAsync(Exception? exception)
    {
        await Semaphore.WaitAsync();

        try
        {
            if (string.IsNullOrWhiteSpace(UnhandledLogFile))
            {
                // Caught below and reported through SafeFallbackLogger, so callers never see this
                // exception.
                throw new InvalidOperationException("UnhandledExceptionLogger.Initialize must be called before logging exceptions.");
            }

            var logDir = Path.GetDirectoryName(UnhandledLogFile);

            if (!string.IsNullOrWhiteSpace(logDir) && !Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // The true argument opens the file in append mode, so each report adds one line
            // holding only the exception's type and message.
            using var writer = new StreamWriter(UnhandledLogFile!, true);

            await writer.WriteLineAsync($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff}|ERROR|UnhandledException|"
                                      + $"Exception Type: {exception?.GetType().FullName} Message:{exception?.Message}");
        }
        catch (Exception ex)
        {
            SafeFallbackLogger.TryLogError(ex, "Failed to log unhandled exception to file.");
        }
        finally
        {
            Semaphore.Release();
        }
    }
}
