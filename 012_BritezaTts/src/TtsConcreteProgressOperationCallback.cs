/*
 * Adapts two delegates into a progress callback. Progress updates and the completion report are
 * forwarded to them, and either may be null, in which case that notification is ignored. The
 * frequency ratio is only stored for callers to read, and the methods are virtual so a subclass
 * can change how they forward.
 */
using System;

namespace Briteza.Tts;

/// <summary>
/// Concrete class that allows creating an operation callback object via a lambda
/// </summary>
public class TtsConcreteProgressOperationCallback : ITtsOperationProgressCallback
{
	public TtsConcreteProgressOperationCallback(float progressFrequencyRatio, Action<long, long> onProgressChanged, Action<bool, Exception> onOperationCompleted)
	{
		ProgressFrequencyRatio = progressFrequencyRatio;
		_onProgressChanged = onProgressChanged;
		_onOperationCompleted = onOperationCompleted;
	}

	public float ProgressFrequencyRatio { get; }

	public virtual void OnProgressChanged(long unitsReceived, long totalUnits)
	{
		_onProgressChanged?.Invoke(unitsReceived, totalUnits);
	}

	public virtual void OnOperationCompleted(bool wasCancelled, Exception error)
	{
		_onOperationCompleted?.Invoke(wasCancelled, error);
	}

	private readonly Action<long, long> _onProgressChanged;
	private readonly Action<bool, Exception> _onOperationCompleted;
}
