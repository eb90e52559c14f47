/*
 * Implements ISynchronizeInvoke by posting delegates to the SynchronizationContext captured at
 * construction. The returned tasks carry each delegate's result. Calls are skipped while the given
 * timer is disabled.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace CommonRefactor.Base.Threading
{
    public class SynchronizationContextInvoke : ISynchronizeInvoke
    {
        private readonly System.Timers.Timer _timer;
        private readonly SynchronizationContext _context;

        public SynchronizationContextInvoke(System.Timers.Timer timer)
        {
            _timer = timer;
            _context = SynchronizationContext.Current;
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            // While the timer is off, the delegate does not run and a finished task with a null
            // result is returned.
            if (!_timer.Enabled)
            {
                return Task.FromResult<object>(null);
            }

            var tcs = new TaskCompletionSource<object>();

            _context.Post(_ =>
            {
                try
                {
                    var result = method.DynamicInvoke(args);
                    // The result or exception goes into the task, so EndInvoke returns it or
                    // rethrows it.
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);

            return tcs.Task;
        }

        public object EndInvoke(IAsyncResult result)
        {
            // Blocks until the posted delegate has run.
            return ((Task<object>)result).Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return EndInvoke(BeginInvoke(method, args));
        }

        /// <summary>
        /// True on any thread whose current context is not the captured instance.
        /// </summary>
        public bool InvokeRequired => !ReferenceEquals(_context, SynchronizationContext.Current);
    }
}
