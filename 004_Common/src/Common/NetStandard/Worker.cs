using System;
using System.Threading;

namespace Common.NetStandard
{
    /// <summary>
    /// Starts its background thread in the constructor, so a derived DoWork can run before the
    /// derived constructor body finishes; derived fields set there may not be ready yet.
    /// </summary>
    public abstract class Worker : IDisposable
    {
        public delegate void WorkDoneHandler();

        public delegate void WorkUpdateHandler(string status, int percentage);

        public event WorkDoneHandler? WorkFinished;

        public event WorkUpdateHandler? WorkUpdate;

        protected SynchronizationContext? SyncContext { get; private init; }

        protected Thread WorkerThread { get; private init; }

        private volatile bool _finished;
        private bool _isDisposed;
        /// <summary>
        /// Determines if this worker has been cancelled. 
        /// </summary>
        public bool IsCancelled => _internalCancellation.IsCancellationRequested;
        /// <summary>
        /// Determines if this worker has finished.
        /// </summary>
        public bool Finished => _finished;

        private readonly CancellationTokenSource _internalCancellation = new();

        protected Worker(ThreadPriority priority)
        {
            // Captured on the constructing thread; events are only raised when this thread has a
            // context, such as a UI thread.
            SyncContext = SynchronizationContext.Current;
            WorkerThread = new Thread(() => DoWork(_internalCancellation.Token))
            {
                IsBackground = true,
                Name = GetType().Name,
                Priority = priority
            };
            WorkerThread.Start();
        }

        /// <summary>
        /// Overrides must call the base method when work completes, or Finished stays false and
        /// WorkFinished is never raised.
        /// </summary>
        protected virtual void DoWork(CancellationToken ct)
        {
            _finished = true;

            // alert the UI thread that we're done
            SendWorkDoneEvent();
        }

        /// <summary>
        /// This sends a done message to the UI thread if possible just invoke and foreget
        /// </summary>
        protected void SendWorkDoneEvent()
        {
            // make sure we've got subscribers and a SynchronisationContext
            if (WorkFinished != null && SyncContext != null)
            {
                // send the event back to the UI thread
                SyncContext.Post(state =>
                {
                    WorkFinished();
                }, null);
            }
        }

        protected void SendWorkUpdateEvent(string status, int percentage)
        {
            // make sure we've got subscribers and a SynchronisationContext
            if (WorkUpdate != null && SyncContext != null)
            {
                // send the event back to the UI thread
                SyncContext.Post(state =>
                {
                    // The delegate is read again when the post runs, so if every handler has been
                    // removed by then this throws.
                    WorkUpdate(status, percentage);
                }, null);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            // Called with false only from a finalizer, where the token source and thread must not
            // be touched.
            if (!disposing)
            {
                return;
            }

            try
            {
                _internalCancellation.Cancel();
                // Waits at most five seconds; a thread still running after that keeps going with a
                // disposed token source.
                WorkerThread.Join(5000);
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                _internalCancellation.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
