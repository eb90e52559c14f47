/*
 * Hooks process-wide unhandled exception events and hands each exception to
 * UnhandledExceptionLogger.RaiseUnhandledException. Register attaches the AppDomain handler and
 * then calls RegisterPlatformHandlers. That method records the most recent first-chance exception
 * in a static field. It also uses reflection to attach a handler to WinUI's
 * Application.UnhandledException, but only when that type and a current application instance
 * exist. The WinUI handler uses the recorded first-chance exception when the reported one has no
 * stack trace. A static flag makes repeated Register calls do nothing; it is set only after every
 * hook is attached.
 */
using Boardmaker.AppHostBase.Logging;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Boardmaker.AppHostBase.ExceptionHandling;

/// <summary>
/// Collection of unhandled exception handlers.
/// Usage:
/// Call UnhandledExceptionHandlers.Register(); as early as possible in Main, before any other code runs,
/// to ensure that any exceptions that occur during initialization are also caught and logged before exiting.
/// </summary>
public static class UnhandledExceptionHandlers
{
    /// <summary>
    /// Set at the end of Register so that later calls return early instead of attaching the
    /// handlers a second time.
    /// </summary>
    private static bool Registered;
    /// <summary>
    /// Overwritten on every first-chance exception in the domain, including ones that are caught
    /// later, so it holds only the most recently thrown exception.
    /// </summary>
    private static Exception? LastFirstChanceException;

    internal static void RegisterPlatformHandlers()
    {
        AppDomain.CurrentDomain.FirstChanceException += (_, args) => LastFirstChanceException = args.Exception;
        TryRegisterWinUiUnhandledException();
    }

    /// <summary>
    /// Unhandled exceptions registration - not much we can do about it other than log everything we can gather.
    /// </summary>
    public static void Register()
    {
        if (Registered)
        {
            return;
        }

        // A thrown object that is not an Exception is wrapped in an InvalidOperationException
        // naming its type, or "<null>". This way the logger always receives an Exception.
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            Exception exception = args.ExceptionObject as Exception ??
                                  new InvalidOperationException($"Unhandled exception object was not an Exception. Type={args.ExceptionObject?.GetType().FullName ?? "<null>"}");

            UnhandledExceptionLogger.RaiseUnhandledException(sender ?? "unknown sender", exception, args.IsTerminating);
        };

        RegisterPlatformHandlers();
        Registered = true;
    }

    private static void TryRegisterWinUiUnhandledException()
    {
        // Type.GetType returns null instead of throwing when neither assembly can be loaded, so a
        // host without WinUI only logs a warning and carries on.
        Type? applicationType = Type.GetType("Microsoft.UI.Xaml.Application, Microsoft.UI.Xaml") ??
                    Type.GetType("Microsoft.UI.Xaml.Application, Microsoft.WinUI");

        if (applicationType is null)
        {
            SafeFallbackLogger.TryLogWarning("WinUI Application type not found; skipping WinUI unhandled exception hook registration.");
            return;
        }

        // Application.Current is read at registration time. If Register runs before the WinUI
        // application object exists, the hook is skipped.
        object? currentApp = applicationType.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);

        if (currentApp is null)
        {
            SafeFallbackLogger.TryLogWarning("WinUI Application.Current is null; skipping WinUI unhandled exception hook registration.");
            return;
        }

        EventInfo? unhandledExceptionEvent = applicationType.GetEvent("UnhandledException", BindingFlags.Public | BindingFlags.Instance);

        if (unhandledExceptionEvent?.EventHandlerType is null)
        {
            SafeFallbackLogger.TryLogWarning("WinUI Application.UnhandledException event was not found; skipping hook registration.");
            return;
        }

        // Delegate.CreateDelegate binds this static method, with its (object, object) parameters,
        // to whatever handler type the event declares.
        MethodInfo handlerMethod = typeof(UnhandledExceptionHandlers).GetMethod(nameof(OnWinUiUnhandledException), BindingFlags.Static | BindingFlags.NonPublic)!;

        Delegate handler = Delegate.CreateDelegate(unhandledExceptionEvent.EventHandlerType, handlerMethod);

        unhandledExceptionEvent.AddEventHandler(currentApp, handler);

        SafeFallbackLogger.TryLogDebug("Registered WinUI Application.UnhandledException hook via reflection.");
    }

    private static void OnWinUiUnhandledException(object sender, object args)
    {
        Exception? exception = args.GetType().GetProperty("Exception", BindingFlags.Public | BindingFlags.Instance)?.GetValue(args) as Exception;

        if (exception is null)
        {
            return;
        }

        // The replacement is whichever exception was thrown most recently in the domain.
        if (exception.StackTrace is null && LastFirstChanceException is not null)
        {
            exception = LastFirstChanceException;
        }

        // WinUI reports are always passed on as terminating.
        UnhandledExceptionLogger.RaiseUnhandledException(sender, exception, isTerminating: true);
    }
}
