using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelteMex.Atom;

/// <summary>
/// In-memory bigram store loaded from a TSV file.
/// Format: word1 &lt;TAB&gt; word2 &lt;TAB&gt; frequency
/// Example: I	want	305
///
/// Loads one bigram file per language.
///
/// File location: Data/{language}/bigrams.tsv
/// </summary>
public class BigramStore
{
    // word1 (case-insensitive) -> list of (word2, frequency) sorted by frequency desc
    private Dictionary<string, List<(string NextWord, int Frequency)>> _bigrams;
    private bool _loaded;
    private string _loadedLanguage;

    /// <summary>
    /// An empty or all-invalid file leaves zero entries and counts as not loaded.
    /// </summary>
    public bool IsLoaded => _loaded && _bigrams != null && _bigrams.Count > 0;

    /// <summary>
    /// Load bigram data for a specific language. Reads from
    /// {dataFolderPath}/{language}/bigrams.tsv.
    /// </summary>
    public bool Load(string dataFolderPath, string language)
    {
        if (string.IsNullOrEmpty(dataFolderPath))
            return false;

        // Skip reload if already loaded for the same language
        if (_loaded && _loadedLanguage == language)
            return IsLoaded;

        // The store is marked loaded before the file is looked up. A later call for the same
        // language returns IsLoaded without retrying, so a missing file keeps reporting false
        // until Clear is called.
        _bigrams = new Dictionary<string, List<(string, int)>>(StringComparer.OrdinalIgnoreCase);
        _loaded = true;
        _loadedLanguage = language;

        var filePath = ResolveBigramPath(dataFolderPath, language);
        if (filePath == null)
            return false;

        // If reading fails, the partial data is cleared but _loaded stays true, so the store stays
        // empty for this language.
        try
        {
            foreach (var line in File.ReadLines(filePath))
            {
                // Skips blank lines and lines starting with '#'.
                if (string.IsNullOrWhiteSpace(line) || line[0] == '#')
                    continue;

                var parts = line.Split('\t');
                // Rows with fewer than three columns are skipped. Columns after the third are
                // ignored.
                if (parts.Length < 3)
                    continue;

                // Rows whose frequency is not an integer are dropped rather than failing the load.
                if (!int.TryParse(parts[2], out var freq))
                    continue;

                var w1 = parts[0];
                var w2 = parts[1];

                // The dictionary ignores case, so "I" and "i" share one list. Repeated pairs are
                // kept as separate entries.
                if (!_bigrams.TryGetValue(w1, out var list))
                {
                    list = new List<(string, int)>();
                    _bigrams[w1] = list;
                }

                list.Add((w2, freq));
            }

            // Sort each word's next-words by frequency descending
            foreach (var list in _bigrams.Values)
                list.Sort((a, b) => b.Frequency.CompareTo(a.Frequency));
        }
        catch
        {
            _bigrams.Clear();
            return false;
        }

        return IsLoaded;
    }

    /// <summary>
    /// Get the most likely next words given the last word in the sentence.
    /// Returns up to 'count' words sorted by frequency (most common first).
    /// </summary>
    public List<string> GetNextWords(string lastWord, int count)
    {
        if (!IsLoaded || string.IsNullOrEmpty(lastWord))
            return null;

        // Returns null both for an unknown word and for a store that is not loaded. A zero or
        // negative count gives an empty list.
        if (!_bigrams.TryGetValue(lastWord, out var list))
            return null;

        return list.Take(count).Select(t => t.NextWord).ToList();
    }

    /// <summary>
    /// Get next words with their bigram frequency counts.
    /// The count is how often the word followed the last word in the loaded data.
    /// </summary>
    public List<(string NextWord, int Frequency)> GetNextWordsWithScores(string lastWord, int count)
    {
        if (!IsLoaded || string.IsNullOrEmpty(lastWord))
            return null;

        if (!_bigrams.TryGetValue(lastWord, out var list))
            return null;

        return list.Take(count).ToList();
    }

    public void Clear()
    {
        // The null check allows Clear to be called before any Load.
        _bigrams?.Clear();
        _loaded = false;
        _loadedLanguage = null;
    }

    /// <summary>
    /// Resolve the bigram TSV file path. Tries exact language first,
    /// then base language (e.g. en-US → en).
    /// </summary>
    private static string ResolveBigramPath(string dataFolderPath, string language)
    {
        // Exact match: Data/en-US/bigrams.tsv
        var path = Path.Combine(dataFolderPath, language, "bigrams.tsv");
        if (File.Exists(path))
            return path;

        // Base language: Data/en/bigrams.tsv
        var baseLang = language.IndexOf('-');
        // Cuts at the first hyphen only, so "zh-Hant-TW" falls back to "zh". A leading hyphen
        // gives no fallback.
        if (baseLang > 0)
        {
            path = Path.Combine(dataFolderPath, language.Substring(0, baseLang), "bigrams.tsv");
            if (File.Exists(path))
                return path;
        }

        return null;
    }
}
