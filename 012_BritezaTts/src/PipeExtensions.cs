/*
 * Gives PipeWriter a blocking Flush: it skips the call when the writer reports no unflushed bytes,
 * otherwise waits on FlushAsync, and ignores cancellation.
 */
using System;
using System.IO.Pipelines;
using System.Threading;

namespace Briteza.Tts;

public static class PipeExtensions
{
	public static void Flush(this PipeWriter writer, CancellationToken cancellationToken)
	{
		try
		{
			if (writer.CanGetUnflushedBytes && writer.UnflushedBytes == 0)
				return;

			writer.FlushAsync(cancellationToken).AsTask().GetAwaiter().GetResult();
		}
		catch (OperationCanceledException)
		{
		}
	}
}
