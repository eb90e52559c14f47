using System;
using System.Buffers;

namespace Briteza.Tts;

public sealed class DoubleBuffer : IDisposable
{
	private int _minBufferSize;
	private readonly ArrayPool<byte> _pool;
	private byte[] _bufferA;
	private byte[] _bufferB;
	private int _nextIndex;
	private bool _disposed;

	public DoubleBuffer(int minBufferSize)
	{
		_minBufferSize = minBufferSize;
		_pool = ArrayPool<byte>.Shared;
	}

	/// <summary>
	/// Hands out the two pooled arrays in turn, so the one given last stays intact while the
	/// other is filled.
	/// </summary>
	public byte[] GetNextBuffer()
	{
		_nextIndex ^= 1;
		if (_nextIndex == 1)
			return _bufferA ??= _pool.Rent(_minBufferSize);
		return _bufferB ??= _pool.Rent(_minBufferSize);
	}

	public void Dispose()
	{
		// Safe to call more than once; returned arrays are cleared so pooled memory does not keep
		// earlier audio bytes.
		if (_disposed) return;

		if (_bufferA != null)
		{
			_pool.Return(_bufferA, clearArray: true);
			_bufferA = null;
		}

		if (_bufferB != null)
		{
			_pool.Return(_bufferB, clearArray: true);
			_bufferB = null;
		}

		_disposed = true;
	}
}
