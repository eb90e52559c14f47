using System.Collections.Generic;

namespace PelteMex.Prediction
{
	/// <summary>
	/// Layer 4: Given preceding words, suggests what might come next.
	/// Also records observed word sequences for reinforcement learning.
	/// </summary>
	public interface INgramProvider
	{
		/// <summary>Get next-word candidates given preceding context words.</summary>
		IReadOnlyList<ScoredWord> GetNextWords(IReadOnlyList<string> contextWords, int count);

		/// <summary>Record a word sequence for learning (reinforced by usage).</summary>
		void RecordSequence(IReadOnlyList<string> words);

		/// <summary>
		/// Returns false when the locale's data cannot be loaded. HasLocale checks availability
		/// without loading.
		/// </summary>
		bool Load(string locale);
		/// <summary>
		/// Persists the sequences recorded since load.
		/// </summary>
		void Save();
		bool HasLocale(string locale);
	}
}
