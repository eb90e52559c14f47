namespace Boardmaker.AppHostServices.Prediction;

/// <summary>
/// Prediction engine that loads languages on demand and keeps learning state.
/// </summary>
public interface ILearningPredictionEngine : Briteza.Prediction.IPredictionEngine
{
	/// <summary>
	/// Load a language if it isn't already loaded.
	/// </summary>
	void EnsureLanguageLoaded(string languageCode);

	/// <summary>
	/// Forward a context event to the engine.
	/// </summary>
	void NotifyContext(string context);

	/// <summary>
	/// Save accumulated learning state.
	/// </summary>
	void SaveLearning();

	/// <summary>
	/// Flush the accumulated learning state.
	/// </summary>
	void FlushLearning();
}
