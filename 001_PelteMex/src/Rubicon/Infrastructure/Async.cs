/*
 * Starts an asynchronous action without the caller awaiting it, and discards any exception the
 * action throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    internal static class Async
    {
        public static async void DoNoWait(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception)
            {
                // ignored errors from fire and forget actions
            }
        }
    }
}
