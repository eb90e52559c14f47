using System.Threading;

namespace Common.NetStandard
{
	/// <summary>
	/// A helper class that lets you run threaded operations and wait on the results without blocking the UI.  
	/// </summary>
	public static class ThreadPoolWithWait
	{
		/// <summary>
		/// Runs the code asynchronously on a thread-pool thread and signals the EventWaitHandle, if one is passed in,
		/// once the delegate has finished.
		/// </summary>
		/// <param name="proc">the delegate to call asynchronously</param>
		/// <param name="parms">the params to pass to the delegate</param>
		/// <param name="eventWait">an EventWaitHandle to signal when done, or null to not signal</param>
		public static void Run(WaitCallback proc, object parms, EventWaitHandle eventWait)
		{
			var job = new Job
			          	{
			          		_proc = proc,
			          		_parms = parms,
			          		_eventWait = eventWait
			          	};

			// Job is a struct, so it is boxed here and the callback gets its own copy.
			ThreadPool.QueueUserWorkItem(ExeWithEvent, job);
		}

		private static void ExeWithEvent(object thing)
		{
			// Only reached if a null state was queued; Run always passes a boxed Job.
			ArgumentNullException.ThrowIfNull(thing, nameof(thing));

			var job = (Job)thing;

			job._proc(job._parms);
			job._eventWait?.Set();
		}

		/// <summary>
		/// Holds the callback, its argument and the optional handle to signal.
		/// </summary>
		private struct Job
		{
			public WaitCallback _proc;
			public EventWaitHandle _eventWait;
			public object _parms;
		}
	}
}
