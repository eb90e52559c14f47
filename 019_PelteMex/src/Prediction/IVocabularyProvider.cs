using System.Collections.Generic;

namespace PelteMex.Prediction
{
	/// <summary>
	/// Layer 1: Provides vocabulary words filtered by prefix, scored by frequency.
	/// Wraps the existing loaded vocabulary files from the last session.
	/// </summary>
	public interface IVocabularyProvider
	{
		/// <summary>
		/// Get candidate words matching the given prefix, scored by frequency.
		/// Returns up to <paramref name="count"/> candidates sorted by WordFrequency descending.
		/// Empty prefix returns the top N most frequent words regardless.
		/// </summary>
		IReadOnlyList<ScoredWord> GetCandidatesByPrefix(string prefix, int count);

		/// <summary>
		/// Get the top N most frequent words (used for empty-prefix display).
		/// </summary>
		IReadOnlyList<ScoredWord> GetTopCandidates(int count);

		/// <summary>
		/// Record that a word was selected by the user (reinforces its score).
		/// </summary>
		void RecordUsage(string word);

		/// <summary>
		/// Returns false if the locale's vocabulary cannot be loaded.
		/// </summary>
		bool Load(string locale);
		/// <summary>
		/// Persists the usage recorded by RecordUsage.
		/// </summary>
		void Save();
		/// <summary>
		/// Reports whether vocabulary exists for the locale without loading it.
		/// </summary>
		bool HasLocale(string locale);
	}
}
