/*
 * Starts a task without making the caller await it, while still logging any exception the task
 * throws so the failure is recorded.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Utils.Extensions;

public static class TaskExtensions
{
    public static async void FireAndForget(this Task task, ILogger logger)
    {
        try
        {
            // Because of ConfigureAwait(false), the catch may run on a thread-pool thread rather
            // than the caller's context.
            await task.ConfigureAwait(false);
        }
        catch(Exception exception)
        {
            logger.LogError(exception, "Error occurred during execution of FireAndForget task.");
        }
    }
}
