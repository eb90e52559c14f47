/*
 * Runs work on the MAUI main thread and returns a task that completes with the work's result or
 * fails with its exception. The three simpler overloads adapt their delegate to Func<Task<T>>, so
 * every call ends in the last overload's TaskCompletionSource logic.
 */
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// This class allows you to pass an action that should invoke from UI thread.
    /// </summary>
    public static class DeviceTask
    {
        public static Task RunOnMainThread(System.Action action)
        {
            return RunOnMainThread(() =>
            {
                action();
                return TaskCache<object>.CompletedTask;
            });
        }

        public static Task<T> RunOnMainThread<T>(System.Func<T> action)
        {
            return RunOnMainThread(() => Task.FromResult(action()));
        }

        public static Task RunOnMainThread(Func<Task> action)
        {
            return RunOnMainThread(async () =>
            {
                await action();
                // This null result is never seen, because callers get the task typed as a plain
                // Task.
                return default(object)!;
            });
        }

        public static Task<T> RunOnMainThread<T>(Func<Task<T>> action)
        {
            var tcs = new TaskCompletionSource<T>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    tcs.SetResult(await action());
                }
                catch (Exception ex)
                {
                    // An exception from the action, whether thrown directly or from an awaited
                    // task, faults the returned task instead of escaping on the UI thread.
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }
    }
}
