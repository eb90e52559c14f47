using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PelteMex.Atom;
using Microsoft.Extensions.Logging;

namespace PelteMex.Prediction
{
    /// <summary>
    /// N-gram provider backed by pre-built seed data from DataFolderPath/{locale}/.
    /// Supports sentence starters, bigram (word pair frequencies), and
    /// trigram (3-word sequence frequencies) levels. Trigrams take priority when
    /// two context words are available.
    /// </summary>
    public class SeedNgramProvider : INgramProvider
    {
        private readonly string _dataFolderPath;
        private readonly ILogger _logger;
        private string _loadedLocale;
        private readonly BigramStore _bigramStore = new BigramStore();
        private readonly TrigramStore _trigramStore = new TrigramStore();
        private List<ScoredWord> _sentenceStarters;

        public SeedNgramProvider(string dataFolderPath, ILogger logger = null)
        {
            _dataFolderPath = dataFolderPath;
            _logger = logger;
        }

        public bool HasLocale(string locale)
        {
            if (string.IsNullOrEmpty(_dataFolderPath) || string.IsNullOrEmpty(locale))
                return false;

            // Check for bigram file (required for any n-gram support)
            if (File.Exists(Path.Combine(_dataFolderPath, locale, "bigrams.tsv")))
                return true;

            // Check base language fallback (e.g., en-US -> en)
            string baseLang = GetBaseLanguage(locale);
            return File.Exists(Path.Combine(_dataFolderPath, baseLang, "bigrams.tsv"));
        }

        public bool Load(string locale)
        {
            // The early return depends only on the bigram store; a locale with trigrams alone
            // reloads on every call.
            if (locale == _loadedLocale && _bigramStore.IsLoaded)
                return true;

            // The locale is recorded even if nothing loads, so the early return is guarded by
            // IsLoaded.
            _loadedLocale = locale;
            bool bigramLoaded = _bigramStore.Load(_dataFolderPath, locale);
            bool trigramLoaded = _trigramStore.Load(_dataFolderPath, locale);

            // Load sentence starters for start-of-sentence prediction
            _sentenceStarters = LoadSentenceStarters(locale);

            // A load that finds only trigrams still reports success.
            return bigramLoaded || trigramLoaded;
        }

        public IReadOnlyList<ScoredWord> GetNextWords(IReadOnlyList<string> contextWords, int count)
        {
            if (contextWords == null || contextWords.Count == 0)
            {
                // Start-of-sentence: return frequency-weighted sentence starters
                if (_sentenceStarters != null && _sentenceStarters.Count > 0)
                    return _sentenceStarters.Count <= count ? _sentenceStarters : _sentenceStarters.GetRange(0, count);
                return new List<ScoredWord>();
            }

            // Try trigram first when 2+ context words available
            if (contextWords.Count >= 2)
            {
                string firstWord = contextWords[contextWords.Count - 2];
                string secondWord = contextWords[contextWords.Count - 1];
                List<string> trigramResults = _trigramStore.GetNextWords(firstWord, secondWord, count);
                if (trigramResults != null && trigramResults.Count > 0)
                    return ToScoredWords(trigramResults, "seed-trigram");
            }

            // Fall back to bigram with last context word
            string lastWord = contextWords[contextWords.Count - 1];
            List<string> bigramResults = _bigramStore.GetNextWords(lastWord, count);
            if (bigramResults != null && bigramResults.Count > 0)
                return ToScoredWords(bigramResults, "seed-bigram");

            return new List<ScoredWord>();
        }
        public void RecordSequence(IReadOnlyList<string> words) { }
        public void Save() { }

        /// <summary>
        /// Assigns confidence scores based on rank position.
        /// Rank order from seed query is preserved: earlier = higher confidence.
        /// </summary>
        private static List<ScoredWord> ToScoredWords(IReadOnlyList<string> words, string source)
        {
            var result = new List<ScoredWord>(words.Count);
            for (int i = 0; i < words.Count; i++)
            {
                // Scores fall by 0.1 per rank: 1.0, 0.9, 0.8, and the tenth item and later get
                // 0.01.
                double score = 1.0 - (i * 0.1);
                result.Add(new ScoredWord(words[i], score > 0 ? score : 0.01, source));
            }
            return result;
        }

        /// <summary>
        /// Reads sentence_starters.tsv (word TAB frequency per line).
        /// Returns ScoredWord entries with frequency-derived confidence.
        /// </summary>
        private List<ScoredWord> LoadSentenceStarters(string locale)
        {
            var starters = new List<ScoredWord>();
            string filePath = Path.Combine(_dataFolderPath, locale, "sentence_starters.tsv");

            if (!File.Exists(filePath))
            {
                string baseLang = GetBaseLanguage(locale);
                if (baseLang != null)
                    filePath = Path.Combine(_dataFolderPath, baseLang, "sentence_starters.tsv");
            }

            if (!File.Exists(filePath))
                return starters;

            try
            {
                foreach (string line in File.ReadLines(filePath))
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;
                    string[] parts = line.Split('\t');
                    string word = parts[0].Trim();
                    if (!string.IsNullOrEmpty(word))
                    {
                        // Frequency from the second column if present, positional fallback otherwise
                        double freq = 1.0 - starters.Count * 0.05;
                        // This parse uses the invariant culture, so decimal separators do not
                        // depend on the machine.
                        if (parts.Length >= 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double col2))
                            freq = col2;

                        starters.Add(new ScoredWord(word, freq > 0 ? freq : 0.01, "sentence-starter"));
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _logger?.LogWarning(ex, "SeedNgramProvider: failed reading sentence_starters.tsv");
            }

            return starters;
        }

        /// <summary>
        /// Extracts the base language from a locale (e.g., "en" from "en-US").
        /// Returns the locale itself if it has no hyphen, null if it is empty.
        /// </summary>
        private static string GetBaseLanguage(string locale)
        {
            if (string.IsNullOrEmpty(locale))
                return null;

            int hyphenIndex = locale.IndexOf('-');
            // Index 0 counts as no hyphen, so "-x" is returned unchanged.
            if (hyphenIndex <= 0)
                return locale;

            return locale.Substring(0, hyphenIndex);
        }
    }
}
