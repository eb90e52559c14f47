using System.Collections.Generic;

namespace PelteMex.Prediction
{
	/// <summary>
	/// Layer 3: Scores a candidate word given the preceding context.
	/// </summary>
	public interface IContextPatternScorer
	{
		/// <summary>
		/// Normalized 0.0-1.0 score for how well the candidate fits the given context.
		/// </summary>
		double GetContextPatternScore(IReadOnlyList<string> contextWords, string candidateWord);
	}
}
