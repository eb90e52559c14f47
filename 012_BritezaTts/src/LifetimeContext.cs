using System;

namespace Briteza.Tts;

/// <summary>
/// A helper class for deploying value types (e.g. locks) through a lexically
/// scoped using block.
/// </summary>
public sealed class LifetimeContext<T> : IDisposable
{
	/// <summary>
	/// Optional; when null, disposing only drops the reference and runs nothing.
	/// </summary>
	private Action<T> _onDispose;

	public LifetimeContext(T value, Action<T> onDispose = null)
	{
		_onDispose = onDispose;
		Value = value;
	}

	public T Value { get; }

	public void Dispose()
	{
		_onDispose?.Invoke(Value);
	}
}
