/*
 * Runs async work items one at a time on a dedicated background thread, blocking that thread on
 * each task before taking the next. The collection holds at most one waiting item, so Enqueue
 * blocks while one is already queued behind the running task. Cancellations and failures are
 * logged and do not stop the loop. Dispose stops new items, waits for the thread to drain the
 * queue, then releases the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Briteza.Tts;

public sealed class SingleTaskQueue : IDisposable
{
	private readonly ILogger _logger;

	private readonly Thread _workingThread;
	private readonly BlockingCollection<Func<Task>> _queue = new BlockingCollection<Func<Task>>(boundedCapacity: 1);

	public SingleTaskQueue(ILogger logger, object owner)
	{
		_logger = logger;

		_workingThread = new Thread(Consume)
		{
			Name = $"{owner.GetType().Name} processing thread",
			IsBackground = true
		};
		_workingThread.Start();
	}

	public void Enqueue(Func<Task> task) => _queue.Add(task);

	public void Dispose()
	{
		_queue.CompleteAdding();
		_workingThread.Join();
		_queue.Dispose();
	}

	/// <summary>
	/// Runs on the worker thread and waits for each item in turn,
	/// so the thread stays alive until the queue is drained.
	/// </summary>
	private void Consume()
	{
		try
		{
			foreach (var work in _queue.GetConsumingEnumerable())
			{
				try
				{
					work().GetAwaiter().GetResult();
				}
				catch (OperationCanceledException)
				{
					_logger.LogTrace("Task cancelled");
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Task failed");
				}
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Queue processing failed");
		}
	}

}
