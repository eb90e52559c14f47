/*
 * Connects a producer that pushes synthesized audio with a consumer that pulls it, through a pipe
 * whose writer blocks once 102400 bytes are unread. WriteAudioData appends and flushes, then
 * signals that writing has begun. TryGetData, under the same lock Dispose takes, copies unread
 * bytes into one of two pooled arrays and hands them out as fresh 2048-byte arrays.
 * CompleteWriting ends the producer side, StreamComplete ends the reader side and releases
 * WaitForStreamComplete, and after cancellation or Dispose every pull returns Aborted.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Runtime.CompilerServices;

namespace Briteza.Tts;

// WARNING: This class is responsible for managing critical memory buffers that are used in a multi-threaded way.
//			As such, it is vital that any changes made to this class are thoroughly reviewed and tested.
//			If this class is not correct, the host application WILL crash.
public sealed partial class PipeAudioStreamDelegate : ITtsAudioStreamDelegate, IDisposable
{
	/// <summary>
	/// 102400 bytes, used both as the pipe's pause threshold and as the minimum size of each pooled
	/// output array, so one drain can take up to that many unread bytes.
	/// </summary>
	private const int BufferSize = 0x19000;
	/// <summary>
	/// Size of each array given to the consumer; the writer resumes once unread bytes drop below
	/// BufferSize minus one chunk, that is 100352.
	/// </summary>
	private const int ChunkSize = 0x800;

	private readonly object _disposeLock;
	private readonly ILogger _logger;
	private readonly CancellationToken _cancellationToken;
	private readonly Pipe _pipe;
	private readonly DoubleBuffer _doubleBuffer;
	private readonly ManualResetEventSlim _writingStartedEvent;
	private readonly ManualResetEventSlim _streamCompleteEvent;
	private CancellationTokenRegistration _cancellationRegistration;
	private bool _disposed;
	private MemoryStream _outputStream;

	public float? Volume { get; }


	public void Dispose()
	{
		lock (_disposeLock)
		{
			if (_disposed) return;

			_logger.LogTrace("Disposing PipeAudioStreamDelegate.");

			// Dropping the registration first keeps the cancellation callback from running while
			// teardown is under way.
			_cancellationRegistration.Dispose();

			TryCompleteWriter();
			TryCompleteReader();

			_outputStream?.Dispose();
			_outputStream = null;

			// Returns both pooled arrays cleared; _outputStream, which may wrap one of them, was
			// already disposed above.
			_doubleBuffer.Dispose();

			// Both events are set before they are disposed, to wake any thread still waiting on
			// them.
			_streamCompleteEvent.Set();
			_writingStartedEvent.Set();

			_streamCompleteEvent.Dispose();
			_writingStartedEvent.Dispose();

			_disposed = true;
		}
	}

	public void WriteAudioData(byte[] audioData)
	{
		// Writes after dispose or cancellation are dropped silently rather than failing.
		if (_disposed || _cancellationToken.IsCancellationRequested) return;

		try
		{
			_pipe.Writer.Write(audioData);
			// Blocks this thread while unread bytes are past the pause threshold, until TryGetData
			// consumes enough; a cancelled flush is swallowed by the extension.
			_pipe.Writer.Flush(_cancellationToken);
			// Set only after the first successful write; until then TryGetData hands out nothing,
			// and WaitForStreamComplete does not wait.
			_writingStartedEvent.Set();
		}
		catch (Exception ex) when (ex is InvalidOperationException or OperationCanceledException)
		{
			lock (_disposeLock)
			{
				// A completed writer or cancelled flush is expected once disposal or cancellation
				// has begun; at any other time it is rethrown.
				if (!_disposed && !_cancellationToken.IsCancellationRequested) throw;
			}
		}
	}

	public void CompleteWriting()
	{
		TryCompleteWriter();
	}

	public void StreamComplete()
	{
		if (_disposed) return;

		_logger.LogTrace("Streaming complete");

		TryCompleteReader();
		_streamCompleteEvent.Set();
	}

	public void WaitForStreamComplete()
	{
		// Returns at once when no audio was ever written.
		if (_writingStartedEvent.IsSet)
		{
			try
			{
				_streamCompleteEvent.Wait(_cancellationToken);
			}
			catch (OperationCanceledException)
			{
				// Expected when cancellation requested
				if (!_streamCompleteEvent.Wait(500))
				{
					// The consumer got a further 500 ms after cancellation to call StreamComplete;
					// setting the event here releases any other waiter.
					_logger.LogWarning("Failed to wait for stream complete.");
					_streamCompleteEvent.Set(); // Force complete to avoid deadlock
				}
			}
		}
	}

	public TtsAudioStreamStatus TryGetData(out byte[] data)
	{
		lock (_disposeLock)
		{
			if (_disposed)
			{
				data = null;
				return TtsAudioStreamStatus.Aborted;
			}

			if (_cancellationToken.IsCancellationRequested)
			{
				_logger.LogTrace("Streaming aborted: cancellation requested");
				data = null;
				return TtsAudioStreamStatus.Aborted;
			}

			// Before the first write this returns Data with a null array, which does not end the
			// stream.
			if (!_writingStartedEvent.IsSet)
			{
				data = null;
				return TtsAudioStreamStatus.Data;
			}

			try
			{
				// Pipe exceptions, such as reading after the reader was completed or a cancelled
				// wait, are turned into Aborted.
				return DrainAudioDataPipe(out data);
			}
			catch (Exception ex)
			{
				_logger.LogTrace("Streaming aborted: {message}", ex.Message);
				data = null;
				return TtsAudioStreamStatus.Aborted;
			}
		}
	}

	internal PipeAudioStreamDelegate(float? volume, CancellationToken cancellationToken, ILogger logger)
	{
		Volume = volume;
		_disposeLock = new object();
		_logger = logger;
		_cancellationToken = cancellationToken;
		_pipe = new Pipe(new PipeOptions(pauseWriterThreshold: BufferSize, resumeWriterThreshold: BufferSize - ChunkSize));
		_doubleBuffer = new DoubleBuffer(BufferSize);
		_writingStartedEvent = new ManualResetEventSlim(false);
		_streamCompleteEvent = new ManualResetEventSlim(false);
		_cancellationRegistration = cancellationToken.Register(DisposeInternal);
	}

	private TtsAudioStreamStatus DrainAudioDataPipe(out byte[] data)
	{
		// Bytes left from the previous drain are served before the pipe is read again, so chunks
		// keep their order.
		if (_outputStream != null && _outputStream.Position < _outputStream.Length)
		{
			data = GetNextDataChunk(_outputStream);
			return TtsAudioStreamStatus.Data;
		}

		while (true)
		{
			ReadResult result;

			if (!_pipe.Reader.TryRead(out result))
			{
				_writingStartedEvent.Wait(_cancellationToken);
				continue;
			}

			if (result.IsCanceled)
			{
				data = null;
				return TtsAudioStreamStatus.Aborted;
			}

			ReadOnlySequence<byte> buffer = result.Buffer;

			if (buffer.Length == 0 && result.IsCompleted)
			{
				_pipe.Reader.AdvanceTo(buffer.End);
				data = null;
				return TtsAudioStreamStatus.Finished;
			}

			if (buffer.Length == 0)
			{
				_pipe.Reader.AdvanceTo(buffer.Start, buffer.End);
				continue;
			}

			byte[] outputBuffer = _doubleBuffer.GetNextBuffer();
			int bytesCopied = CopyToOutputBuffer(buffer, outputBuffer);
			if (bytesCopied == 0)
			{
				_pipe.Reader.AdvanceTo(buffer.Start, buffer.End);
				continue;
			}

			// Only the copied bytes are consumed; anything past the array's length stays in the
			// pipe. Example: 5000 unread bytes give a 5000-byte stream, returned as 2048 now, then
			// 2048 and 904 on the next two calls.
			var consumed = buffer.GetPosition(bytesCopied);
			_pipe.Reader.AdvanceTo(consumed, buffer.End);

			_outputStream?.Dispose();
			_outputStream = new MemoryStream(outputBuffer, 0, bytesCopied, writable: false, publiclyVisible: true);
			data = GetNextDataChunk(_outputStream);

			return TtsAudioStreamStatus.Data;
		}
	}

	private static byte[] GetNextDataChunk(MemoryStream stream)
	{
		int count = (int)Math.Min(ChunkSize, stream.Length - stream.Position);
		// A new array for each chunk, so callers hold no reference into the pooled arrays that
		// Dispose clears and returns.
		byte[] chunk = new byte[count];
		stream.Read(chunk, 0, count);
		return chunk;
	}

	private static int CopyToOutputBuffer(ReadOnlySequence<byte> source, byte[] destination)
	{
		int length = (int)Math.Min(source.Length, destination.Length);
		var slice = source.Slice(0, length);
		slice.CopyTo(destination);
		return length;
	}

	/// <summary>
	/// InvalidOperationException from completing is ignored, so StreamComplete and Dispose can both
	/// call this, and so can CompleteWriting and Dispose.
	/// </summary>
	private void TryCompleteReader()
	{
		try
		{
			_pipe.Reader.Complete();
		}
		catch (InvalidOperationException)
		{
		}
	}

	private void TryCompleteWriter()
	{
		try
		{
			_pipe.Writer.Complete();
		}
		catch (InvalidOperationException)
		{
		}
	}
}
