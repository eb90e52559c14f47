using Briteza.Prediction;

namespace Boardmaker.AppHostServices.Prediction;

/// <summary>
/// Builds the Briteza prediction engine the host uses.
/// </summary>
public interface IPredictionEngineFactory
{
	/// <summary>
	/// Returns the base engine type; callers needing learning must check for
	/// ILearningPredictionEngine.
	/// </summary>
	IPredictionEngine Create();
}
