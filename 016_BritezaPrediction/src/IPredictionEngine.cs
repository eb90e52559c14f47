namespace Briteza.Prediction
{
	/// <summary>
	/// A registered source of word predictors; managers check HasLanguage before calling
	/// FactoryWordPredictor, which can throw.
	/// </summary>
	public interface IPredictionEngine
	{
		PredictionEngineInfo Info { get; }

		/// <summary>
		/// Checks if engine can handle a given language
		/// </summary>
		bool HasLanguage(string languageCode);

		///<summary>
		/// Creates instance of WordPredictor class that implements <c>IWordPredictor</c>.
		/// Throws an exception if engine doesn't support language
		/// </summary>
		/// <returns>IWordPredictor</returns>
		IWordPredictor FactoryWordPredictor(string languageCode);
	}
}
