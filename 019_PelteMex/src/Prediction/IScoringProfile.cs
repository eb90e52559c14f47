using System.Collections.Generic;

namespace PelteMex.Prediction
{
	/// <summary>
	/// Layer 2: Combines multiple signal scores into a final word score.
	/// One concrete profile per product family. Easily tunable via constructor config.
	/// </summary>
	public interface IScoringProfile
	{
		/// <summary>Weight for the base frequency signal.</summary>
		double FrequencyWeight { get; }

		/// <summary>Weight for the user frequency signal.</summary>
		double UserFrequencyWeight { get; }

		/// <summary>Weight for the N-gram context signal.</summary>
		double NgramWeight { get; }

		/// <summary>Weight for the recency signal.</summary>
		double RecencyWeight { get; }

		/// <summary>Bonus multiplier for short words (fewer syllables preferred).</summary>
		double ShortWordBonus { get; }

		/// <summary>Maximum syllable count before short-word bonus diminishes.</summary>
		int MaxPreferredSyllables { get; }

		/// <summary>
		/// Compute the final score from a word's raw signal scores.
		/// Implementation: Frequency + UserFrequency + Ngram + Recency + ShortWord bonus.
		/// </summary>
		double ComputeScore(IReadOnlyDictionary<string, double> signals);
	}
}
