namespace PelteMex.Rubicon.ActivityConverter;

/// <summary>
/// Thrown when a conversion neither completed within its timeout nor stopped after being
/// cancelled, and for every later conversion attempt in the same process.
/// </summary>
public sealed class ConversionAbandonedException : Exception
{
	/// <summary>
	/// Raised for the conversion that overran both its timeout and its grace.
	/// </summary>
	internal ConversionAbandonedException(string inputPath, TimeSpan timeout, TimeSpan grace)
		: base($"Conversion of '{inputPath}' did not complete within {timeout.TotalSeconds:0}s, and did not stop within {grace.TotalSeconds:0}s of being cancelled. The conversion thread is still running, so this process cannot convert again.")
	{
		this.InputPath = inputPath;
	}

	/// <summary>
	/// Raised for every attempt after one conversion has been abandoned; InputPath stays null.
	/// </summary>
	internal ConversionAbandonedException()
		: base("An earlier conversion in this process was abandoned while still running, so the converter statics can no longer be trusted. Start a new process.")
	{
	}

	/// <summary>Input path of the abandoned conversion; null for a later refused attempt.</summary>
	public string InputPath { get; }
}
