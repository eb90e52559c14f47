using System;
using System.IO;
using System.Threading;

namespace ProjectSys
{
	/// <summary>
	/// Retries a media write that fails (e.g. on a file that is briefly locked), cleaning up what
	/// the failed attempt left before each retry.
	/// </summary>
	internal static class MediaWriteRetry
	{
		private const int MaxAttempts = 3;
		private const int RetryDelayMs = 50;

		/// <summary>
		/// True once attempt succeeds; false when every attempt failed or cleanup failed.
		/// </summary>
		public static bool Run(Func<bool> attempt, Func<bool> cleanup)
		{
			for (int tries = 1; ; tries++)
			{
				bool done;
				try
				{
					done = attempt();
				}
				catch (IOException)
				{
					done = false;
				}
				if (done)
					return true;
				if (tries >= MaxAttempts || !cleanup())
					return false;
				Thread.Sleep(RetryDelayMs);
			}
		}
	}
}
