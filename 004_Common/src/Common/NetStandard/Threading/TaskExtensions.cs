/*
 * Attaches logging to a task without changing it: faults are logged as errors with their
 * exception, and cancellations as warnings. The same task is returned for chaining or awaiting.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Common.NetStandard.Threading
{
    public static class TaskExtensions
    {
        public static Task ContinueWithLogOnFaulted(this Task task, ILogger logger,
            [StringSyntax(StringSyntaxAttribute.CompositeFormat)] string message,
            params object[] args)
        {
            _ = task.ContinueWith(t => logger.LogError(t.Exception, message, args),
                TaskContinuationOptions.OnlyOnFaulted);
            // The prefix joins the format string, so args still fill its placeholders.
            _ = task.ContinueWith(t => logger.LogWarning("Task was canceled: " + message, args),
                TaskContinuationOptions.OnlyOnCanceled);
            return task;
        }
    }
}
