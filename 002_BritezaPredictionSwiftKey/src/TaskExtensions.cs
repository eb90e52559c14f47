/*
 * Lets callers start a task without awaiting it, while still logging any exception it throws.
 */
using System;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Task extensions
    /// </summary>
    internal static class TaskExtensions
    {
        /// <summary>
        /// Being async void, it returns to the caller at the first incomplete await, and the caller
        /// cannot observe completion.
        /// </summary>
        public static async void FireAndForget(this Task task, IBritezaPredictionLogger logger)
        {
            try
            {
                //Unwind Tasks
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger?.LogAndTrackError(e, $"Exception thrown during SwiftKey FireAndForget.");
            }
        }
    }
}
