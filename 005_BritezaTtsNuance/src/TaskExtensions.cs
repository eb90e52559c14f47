/*
 * Awaits a task without making the caller wait, and hands any exception's text to the optional
 * logger instead of rethrowing it.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Tts.Nuance
{
	internal static class TaskExtensions
	{
		public static async void FireAndForget(this Task task, Action<string> logger)
		{
			try
			{
				await task.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception arg)
			{
				logger?.Invoke($"Exception thrown during FireAndForget.\n\t {arg}");
			}
		}
	}
}
