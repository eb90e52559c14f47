// Stands in for the WinUI UI thread and its DispatcherQueue: the thread that installs the loop is the
// main thread, and everything dispatched or posted to it runs there, in order, while the host pumps.
// Work dispatched with DispatchTracked runs under a context that counts the async operations it
// starts (async void handlers), so the host can tell when the work that a message started is done.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace HostStandIns;

public sealed class MainLoop : IDispatcherProvider, IDispatcher
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread = Thread.CurrentThread;
    private readonly LoopContext _context;
    private readonly LoopContext _tracked;

    private MainLoop()
    {
        _context = new LoopContext(this);
        _tracked = new LoopContext(this);
    }

    /// <summary>
    /// Makes the calling thread the main thread.
    /// </summary>
    public static MainLoop Install()
    {
        var loop = new MainLoop();
        SynchronizationContext.SetSynchronizationContext(loop._context);
        DispatcherProvider.SetCurrent(loop);
        return loop;
    }

    /// <summary>
    /// Nothing is queued, and every async operation that tracked work started has ended.
    /// </summary>
    public bool IsIdle => _queue.Count == 0 && _tracked.Operations == 0;

    public IDispatcher GetForCurrentThread() => this;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public void DispatchTracked(Action action) => Dispatch(() => _tracked.Run(action));

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    /// <summary>
    /// Runs the dispatched work until the condition holds; it is checked after each item and at
    /// least every 100 ms.
    /// </summary>
    public void RunUntil(Func<bool> done)
    {
        while (!done())
        {
            if (_queue.TryTake(out var action, 100))
            {
                action();
            }
        }
    }

    private sealed class LoopContext(MainLoop loop) : SynchronizationContext
    {
        private int _operations;

        public int Operations => Volatile.Read(ref _operations);

        /// <summary>
        /// Runs the action with this context as the current one, so that what it posts comes back
        /// here.
        /// </summary>
        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        public override void Post(SendOrPostCallback d, object? state) => loop.Dispatch(() => Run(() => d(state)));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!loop.IsDispatchRequired)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            loop.Dispatch(() =>
            {
                try { Run(() => d(state)); }
                finally { done.Set(); }
            });
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => loop.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRunning)
            {
                return;
            }
            if (!IsRepeating)
            {
                Stop();
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
