using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Prediction
{
	/// <summary>
	/// Callback for SimpleValidator -- checks if a complete word is valid in the vocabulary.
	/// </summary>
	public delegate bool SimpleValidationDelegate(string word);

	/// <summary>
	/// The facade consumed by PredictionTheater. Combines vocabulary, scoring, and
	/// context-pattern modeling into a single prediction list. Async-first because
	/// vocabulary lookup may involve disk I/O.
	/// </summary>
	public interface IPredictionService
	{
		/// <summary>
		/// Delegate for validating complete words. Returns true if word is valid
		/// in the current vocabulary. Null if no validation is needed.
		/// </summary>
		SimpleValidationDelegate OnSimpleValidation { get; set; }

		/// <summary>
		/// Builds and returns the prediction word list for the given text context.
		/// Runs the full ranking pipeline: candidate generation -> scoring -> ordering.
		/// </summary>
		Task<IReadOnlyList<string>> GetPredictionListAsync(string context);

		/// <summary>
		/// If true, record user selections for learning (reinforcement).
		/// Master switch for the entire learning system.
		/// </summary>
		bool EnableUserLearning { get; }

		/// <summary>
		/// Worker 3: Saves all learning data (vocabulary + n-grams) to disk.
		/// Called on session close or context switch (e.g., guest user setup basket close).
		/// </summary>
		void SaveLearningData();

		/// <summary>
		/// Flushes pending learning data.
		/// </summary>
		void FlushLearningData();
	}
}
