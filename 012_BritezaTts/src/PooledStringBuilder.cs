/*
 * Builds a string in a char array rented from the shared pool. When more room is needed it rents a
 * larger array, copies the used part and returns the old one. Reset keeps the array and rewinds
 * Length; ToString copies the used part out. Example: an array of 256 holding 250 chars, appending
 * 10 gives needed 260, so 512 is rented.
 */
using System;
using System.Buffers;

namespace Briteza.Tts;

public sealed class PooledStringBuilder : IDisposable
{
	private static readonly ArrayPool<char> _sharedPool = ArrayPool<char>.Shared;

	private char[] _buffer;
	#region PooledStringBuilder
	public PooledStringBuilder(int initialCapacity = 256)
	{
		_buffer = _sharedPool.Rent(initialCapacity);
	}

	public int Length { get; private set; }

	public void Dispose()
	{
		_sharedPool.Return(_buffer);
	}

	public void Reset()
	{
		Length = 0;
	}

	public PooledStringBuilder Append(char c)
	{
		Ensure(1);
		_buffer[Length++] = c;
		return this;
	}

	public PooledStringBuilder Append(string s)
	{
		if (string.IsNullOrEmpty(s)) return this;
		Ensure(s.Length);
		s.AsSpan().CopyTo(_buffer.AsSpan(Length));
		Length += s.Length;
		return this;
	}

	public override string ToString()
	{
		return new string(_buffer, 0, Length);
	}
	#endregion

	private void Ensure(int extraCapacity)
	{
		int needed = Length + extraCapacity;
		if (needed <= _buffer.Length) return;

		// Math.Max covers a zero-length array, which doubling alone would never grow.
		int newSize = Math.Max(_buffer.Length * 2, 1);
		while (needed > newSize) newSize *= 2;

		var newBuffer = _sharedPool.Rent(newSize);
		_buffer.AsSpan(0, Length).CopyTo(newBuffer);
		_sharedPool.Return(_buffer);
		_buffer = newBuffer;
	}
}
