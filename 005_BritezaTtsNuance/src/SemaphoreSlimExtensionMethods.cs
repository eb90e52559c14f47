/*
 * Runs an async operation while holding a SemaphoreSlim. The non-generic overloads wrap the
 * operation so it returns a discarded 0, which lets all lock handling live in the generic method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.Nuance
{
	internal static class SemaphoreSlimExtensionMethods
	{
		public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op)
		{
			return llock.DoLockedOperation(op, CancellationToken.None);
		}

		public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
		{
			return llock.DoLockedOperation(async (CancellationToken ct) =>
			{
				await op(ct);
				return 0;
			}, cancellationToken);
		}

		public static async Task<T> DoLockedOperation<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken)
		{
			T result;
			result = default(T);
			bool release = true;
			try
			{
				try
				{
					await llock.WaitAsync(cancellationToken);
				}
				catch (OperationCanceledException)
				{
					// The wait was canceled before the lock was taken, so the finally block must
					// skip Release; the method returns default.
					release = false;
					return result;
				}
				try
				{
					result = await op(cancellationToken);
				}
				catch (OperationCanceledException)
				{
					// A canceled operation returns the default result instead of throwing, and the
					// finally block still releases the held lock.
					return result;
				}
			}
			finally
			{
				if (release)
				{
					llock.Release();
				}
			}
			return result;
		}
	}
}
