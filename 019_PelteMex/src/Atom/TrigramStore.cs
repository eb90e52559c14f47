using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelteMex.Atom;

/// <summary>
/// In-memory store for trigram data (word1 word2 -> next word predictions).
/// File format, one prediction per line: word1\tword2\tnextWord\tscore
/// </summary>
public class TrigramStore
{
    // Key: "word1\tword2", Value: list of (nextWord, score) sorted by score descending
    private Dictionary<string, List<(string word, int score)>> _trigrams;
    private bool _loaded;
    private string _loadedLanguage;

    /// <summary>
    /// True only when at least one trigram was parsed; a file that exists but has no valid lines
    /// counts as not loaded.
    /// </summary>
    public bool IsLoaded => _loaded && _trigrams != null && _trigrams.Count > 0;

    /// <summary>
    /// Load trigram data for a language. Parses the file into memory.
    /// </summary>
    /// <param name="dataFolderPath">Path to the DataLW directory (contains language subfolders).</param>
    /// <param name="language">Language code, e.g. "en-US".</param>
    /// <returns>True if data loaded successfully.</returns>
    public bool Load(string dataFolderPath, string language)
    {
        if (string.IsNullOrEmpty(dataFolderPath))
            return false;

        // If already loaded for this language, skip
        if (_loaded && _loadedLanguage == language)
            return IsLoaded;

        // Keys ignore case, so "The\tcat" and "the\tCAT" share one list.
        _trigrams = new Dictionary<string, List<(string, int)>>(StringComparer.OrdinalIgnoreCase);
        _loaded = true;
        _loadedLanguage = language;

        // Look for trigrams.tsv under the language folder
        string trigramPath = ResolveTrigramPath(dataFolderPath, language);
        if (trigramPath == null)
            return false;

        try
        {
            foreach (string line in File.ReadLines(trigramPath))
            {
                if (string.IsNullOrWhiteSpace(line) || line[0] == '#')
                    continue;

                // Format: word1\tword2\tnextWord\tscore
                string[] parts = line.Split('\t');
                // Lines with fewer than four fields or a score that is not a whole number are
                // skipped; extra fields are ignored.
                if (parts.Length < 4 || !int.TryParse(parts[3], out int score))
                    continue;

                // A tab joins the two words, which cannot clash as long as the words themselves
                // have no tabs; Split has already removed tabs from the file fields.
                string key = parts[0] + "\t" + parts[1];
                string nextWord = parts[2];

                if (!_trigrams.TryGetValue(key, out var pairs))
                {
                    pairs = new List<(string, int)>();
                    _trigrams[key] = pairs;
                }
                pairs.Add((nextWord, score));
            }

            // Sort by score descending
            foreach (var list in _trigrams.Values)
            {
                // The sort is not stable, so the order among equal scores is not fixed; repeated
                // next words stay as separate entries.
                list.Sort((a, b) => b.Item2.CompareTo(a.Item2));
            }
        }
        catch (Exception)
        {
            // Any read error empties the whole table, so a partly read file never leaves partial
            // predictions behind.
            _trigrams.Clear();
            return false;
        }

        return IsLoaded;
    }

    /// <summary>
    /// Get top N predicted next words for a given two-word context.
    /// </summary>
    /// <param name="word1">Second-to-last word.</param>
    /// <param name="word2">Last word.</param>
    /// <param name="count">Maximum number of predictions to return.</param>
    /// <returns>List of predicted next words, or null if no matches.</returns>
    public List<string> GetNextWords(string word1, string word2, int count)
    {
        if (!IsLoaded || string.IsNullOrEmpty(word1) || string.IsNullOrEmpty(word2))
            return null;

        string key = word1 + "\t" + word2;
        if (!_trigrams.TryGetValue(key, out var pairs))
            return null;

        var results = new List<string>();
        // A zero or negative count gives an empty list, not null; null means no data or no match.
        int limit = System.Math.Min(count, pairs.Count);
        for (int i = 0; i < limit; i++)
        {
            results.Add(pairs[i].word);
        }
        return results;
    }

    /// <summary>
    /// Get top N predicted next words with their scores for a given two-word context (for debugging).
    /// </summary>
    public List<(string word, int score)> GetNextWordsWithScores(string word1, string word2, int count)
    {
        if (!IsLoaded || string.IsNullOrEmpty(word1) || string.IsNullOrEmpty(word2))
            return null;

        string key = word1 + "\t" + word2;
        if (!_trigrams.TryGetValue(key, out var pairs))
            return null;

        var results = new List<(string, int)>();
        int limit = System.Math.Min(count, pairs.Count);
        for (int i = 0; i < limit; i++)
        {
            results.Add(pairs[i]);
        }
        return results;
    }

    /// <summary>
    /// Clear loaded trigram data.
    /// </summary>
    public void Clear()
    {
        _trigrams?.Clear();
        _loaded = false;
        _loadedLanguage = null;
    }

    /// <summary>
    /// Resolve the trigram file path for a language. Tries exact match first, then base language.
    /// </summary>
    private static string ResolveTrigramPath(string dataFolderPath, string language)
    {
        // Try exact language folder
        string exactPath = Path.Combine(dataFolderPath, language, "trigrams.tsv");
        if (File.Exists(exactPath))
            return exactPath;

        // Try base language (e.g. "en" from "en-US")
        int dash = language.IndexOf('-');
        // A dash at position 0 is not used as a split point, so "-x" gets no base-language
        // fallback.
        if (dash > 0)
        {
            string baseLang = language.Substring(0, dash);
            string basePath = Path.Combine(dataFolderPath, baseLang, "trigrams.tsv");
            if (File.Exists(basePath))
                return basePath;
        }

        return null;
    }
}
