using System;

namespace Briteza.Tts;

public interface ITtsOperationProgressCallback
{
	/// <summary>
	/// How often progress is wanted, as a part of the whole (0.1 = every tenth).
	/// </summary>
	float ProgressFrequencyRatio { get; }
	void OnProgressChanged(long unitsReceived, long totalUnits);
	void OnOperationCompleted(bool wasCancelled, Exception error);
}

/// <summary>
/// As ITtsOperationProgressCallback, with the operation's result at completion.
/// </summary>
public interface ITtsOperationProgressCallback<T>
{
	float ProgressFrequencyRatio { get; }
	void OnProgressChanged(long unitsReceived, long totalUnits);
	void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject);
}
