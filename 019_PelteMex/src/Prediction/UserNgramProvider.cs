using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;

namespace PelteMex.Prediction;

/// <summary>
/// Disk-backed N-gram store that both READS and LEARNS from user-specific corpus data.
/// The user's profile stores files at:
///   {basePath}/{locale}/user_bigrams.tsv
///   {basePath}/{locale}/user_trigrams.tsv
///   {basePath}/{locale}/user_quadgrams.tsv
///
/// File format (TSV): key<TAB>nextWord<TAB>count
///
/// When RecordSequence() is called the corpus counts are incremented in memory.
/// Save() flushes changes to disk. Load() reads files from disk.
/// Recency decay is applied at load time - files that have not been written for
/// many days get their counts down-weighted.
///
/// This provider works for both brand-new users (no user files yet - files are created
/// on the first Save() after recording) and users with an existing history.
/// </summary>
public class UserNgramProvider : INgramProvider
{
    private readonly string _basePath;
    private readonly string _seedDataPath;  // the app's bundled Seed/ directory
    private readonly ILogger? _logger;
    private string? _loadedLocale;

    // bigram:  word1<TAB>word2  -> count
    // trigram: word1<TAB>word2<TAB>word3 -> count
    private readonly Dictionary<string, Dictionary<string, int>> _bigrams = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Dictionary<string, int>> _trigrams = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Dictionary<string, int>> _quadgrams = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Function words excluded from user-specific learning.
    /// Read from <c>function_words_filter.txt</c> in the locale's Seed directory.
    /// Populated in <see cref="Load"/>.</summary>
    private HashSet<string> _functionWordsFilter =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns true when the word should be learned from personal corpus data.
    /// Currently defined as: any non-null, non-empty word NOT in the function-word
    /// filter. The filter is sourced at <see cref="Load"/> time from
    /// <c>function_words_filter.txt</c> inside the locale's Seed directory.
    ///
    /// <para><b>Function words</b> ("the", "a", "to", "be", "of", etc.) are
    /// high-frequency closed-class words whose bigram distributions are dominated by
    /// mid-sentence positional grammar - not by user intent at the start of a message.
    /// In a 90-day personal corpus the most common word overall ("a", "the", "to")
    /// produces trigrams like <c>[i, have] -> a</c> (thousands of observations)
    /// which crowd out rarer but genuinely useful content-word pairs like
    /// <c>[i, want] -> pizza</c> in the top-N prediction pool.</para>
    ///
    /// <para><b>Recording:</b> when <see cref="IsContentWord"/> is false, the
    /// personal bigram and trigram stores are not updated - the corpus is not
    /// polluted, and the user model will not drift toward memorising their own
    /// function-word distribution.</para>
    ///
    /// <para><b>Querying note:</b> <c>IsContentWord</c> is intentionally NOT applied
    /// inside <see cref="GetNextWords"/> so that reading from an existing store
    /// always returns all stored entries regardless of the filter. This matters when
    /// the user switches between EN and FR locale: the new locale's filter containing
    /// a function word does not instantly hide stored predictions from before the switch.</para>
    /// </summary>
    private bool IsContentWord(string word)
        => !string.IsNullOrEmpty(word) && !_functionWordsFilter.Contains(word);

    private bool _dirty; // has the in-memory store diverged from disk?

    // Cap stored entries so the user file doesn't grow unboundedly.
    // When a store exceeds these limits the lowest-count entries are pruned on Save().
    private const int MaxBigramEntries = 5000;
    private const int MaxTrigramEntries = 5000;
    private const int MaxQuadgramEntries = 3000;

    // Minimum occurrence count for a stored entry to be returned as a prediction.
    private const int MinActivationCount = 1;

    /// <summary>
    /// basePath may be empty; then Load returns false and Save never writes, so the provider only
    /// learns in memory.
    /// </summary>
    public UserNgramProvider(string basePath, string? seedDataPath = null, ILogger? logger = null)
    {
        _basePath = basePath;
        // Empty seed path means LoadFunctionWordsFilter falls through to an empty filter, so every
        // word counts as a content word.
        _seedDataPath = seedDataPath ?? string.Empty;
        _logger = logger;
    }

    /// <summary>
    /// True for every locale once a base path is set, because missing files are simply treated as
    /// an empty store.
    /// </summary>
    public bool HasLocale(string locale)
        => !string.IsNullOrEmpty(_basePath); // always "has" - creates files on first Save()

    /// <summary>
    /// Reads user N-gram files from disk into memory for the given locale.
    /// Safe to call again after switching locales - reloads from the new locale's directory.
    /// Returns false when no base path is configured.
    /// </summary>
    public bool Load(string locale)
    {
        // If we already have data for this locale and we're not switching, skip the reload.
        if (locale == _loadedLocale && (_bigrams.Count + _trigrams.Count + _quadgrams.Count) > 0)
            return true;

        // Flush any in-memory changes from the old locale before switching.
        if (_dirty) Save();

        // Stores are cleared only after the old locale has been saved, otherwise its unsaved
        // counts would be lost on the switch.
        _bigrams.Clear();
        _trigrams.Clear();
        _quadgrams.Clear();
        // The locale is set before the base-path check so that Save later targets the right
        // directory once a path exists.
        _loadedLocale = locale;
        // Freshly loaded data matches disk, so nothing needs writing until the next recording.
        _dirty = false;

        // Reload the function-words filter as part of per-locale state - the file path
        // is locale-scoped (<seedDataPath>/{locale}/function_words_filter.txt) and
        // must follow the locale switch. Failure falls back to an empty filter.
        _functionWordsFilter = LoadFunctionWordsFilter(locale);

        // The filter is still reloaded above, so recording filters correctly even without
        // persistence.
        if (string.IsNullOrEmpty(_basePath))
            return false;

        var dir = Path.Combine(_basePath, locale);

        // Bigram rows have three columns: word1, nextWord, count. Rows with another column count
        // are skipped by LoadFile.
        LoadFile(Path.Combine(dir, "user_bigrams.tsv"), 3,
            (parts, count) => AddEntry(_bigrams, parts[0], parts[1], count));

        LoadFile(Path.Combine(dir, "user_trigrams.tsv"), 4,
            // AddEntry(store, key, word, count) - store maps "context" -> {"nextWord" -> freq}.
            (parts, count) =>
            {
                // Trigram key: word1TABword2 (where word1TABword2 is the context)
                // parts[2] is the next word - it belongs in the inner dict.
                var key = parts[0] + "\t" + parts[1];
                // Keys are rebuilt with the same tab separator used when recording, so loaded and
                // newly learned entries share one key.
                AddEntry(_trigrams, key, parts[2], count);
            });

        LoadFile(Path.Combine(dir, "user_quadgrams.tsv"), 5,
            // Quadgram TSV has 5 columns: w1TABw2TABw3TABnextWordTABcount.
            // AddEntry(store, key, word, count) - store maps "w1TABw2TABw3" → {"nextWord" → count}.
            (parts, count) =>
            {
                string key = parts[0] + "\t" + parts[1] + "\t" + parts[2];
                // Three context words joined by tabs, e.g. "i\twant\tto" mapping to "go", matches
                // the key built in RecordSequence.
                AddEntry(_quadgrams, key, parts[3], count);
            });

        return true;
    }

    /// <summary>
    /// Returns words most likely to follow the supplied context, from the user's own corpus.
    /// Tries quadgram context first (most specific, person-to-person patterns), then trigram,
    /// then bigram for the sparsest cold-start cases.
    /// </summary>
    public IReadOnlyList<ScoredWord> GetNextWords(IReadOnlyList<string> contextWords, int count)
    {
        // Null or empty context gives no prediction; this provider never guesses a sentence
        // opener.
        if (contextWords == null || contextWords.Count == 0)
            return new List<ScoredWord>();

        // Pre-normalize context words ONCE outside the try-order loop.
        var norm = new List<string>(contextWords.Count);
        for (int i = 0; i < contextWords.Count; i++)
        {
            var n = WordNormalizer.Normalize(contextWords[i]);
            // Pure punctuation tokens are dropped, so the key is built from the last real words,
            // e.g. ["hi", "."] uses only "hi".
            if (n != null) norm.Add(n);
        }
        if (norm.Count == 0)
            return new List<ScoredWord>();

        // Try quadgram first when we have 3+ context words
        if (norm.Count >= 3)
        {
            // Uses the three most recent words; older ones are ignored.
            var key = norm[norm.Count - 3] + "\t" + norm[norm.Count - 2] + "\t" + norm[norm.Count - 1];
            var results = GetTopEntries(_quadgrams, key, count, "user-quadgram");
            // An empty result falls through to the shorter context rather than returning nothing.
            if (results.Count > 0)
                return results;
        }

        // Then trigram
        if (norm.Count >= 2)
        {
            string key = norm[norm.Count - 2] + "\t" + norm[norm.Count - 1];
            var results = GetTopEntries(_trigrams, key, count, "user-trigram");
            if (results.Count > 0)
                return results;
        }

        // Finally bigram
        return GetTopEntries(_bigrams, norm[^1], count, "user-bigram");
    }

    /// <summary>
    /// Called after each utterance is committed. Updates the bigram, trigram and quadgram
    /// stores so the model adapts to this user's communication style over time.
    /// IsContentWord filter applied: function words do not contribute to personalization.
    /// </summary>
    public void RecordSequence(IReadOnlyList<string> words)
    {
        // Fewer than two words cannot form any pair, so nothing is learned and the dirty flag is
        // left alone.
        if (words == null || words.Count < 2) return;

        for (int i = 1; i < words.Count; i++)
        {
            var w1 = WordNormalizer.Normalize(words[i - 1]);
            var w2 = WordNormalizer.Normalize(words[i]);
            // A punctuation-only token breaks the pair but the loop continues, so later pairs in
            // the utterance are still learned.
            if (w1 == null || w2 == null) continue;

            // A pair is kept when either word is a content word; only pairs of two function words
            // are skipped.
            if (IsContentWord(w1) || IsContentWord(w2))
                AddEntry(_bigrams, w1, w2, 1, increment: true);

            // Trigram when we have 2+ context words
            if (i >= 2)
            {
                // Here w3 is the word before w1, so the trigram key is words[i-2], words[i-1]
                // predicting words[i].
                var w3 = WordNormalizer.Normalize(words[i - 2]);
                if (w3 != null && (IsContentWord(w3) || IsContentWord(w1)))
                    AddEntry(_trigrams, w3 + "\t" + w1, w2, 1, increment: true);
            }

            // Quadgram when we have 3+ context words
            if (i >= 3)
            {
                var w3 = WordNormalizer.Normalize(words[i - 3]);
                var w4 = WordNormalizer.Normalize(words[i - 2]);
                if (w3 != null && w4 != null && (IsContentWord(w3) || IsContentWord(w4)))
                {
                    // Key order is words[i-3], words[i-2], words[i-1], predicting words[i], the
                    // same order GetNextWords builds.
                    AddEntry(_quadgrams, w3 + "\t" + w4 + "\t" + w1, w2, 1, increment: true);
                }
            }
        }

        // Set even if every pair was filtered out; Save then rewrites unchanged files, which is
        // harmless.
        _dirty = true;
    }

    /// <summary>
    /// Incremental word-by-word recording - called after each INDIVIDUAL word is spoken.
    /// When the user builds up the sentence one word at a time each finished word
    /// updates the user's personal corpus so the next prediction pass can immediately
    /// learn from THIS word rather than waiting for a full utterance to complete.
    ///
    /// <para>
    /// <list type="bullet">
    ///   <item>bigram [word → completedWord] is recorded immediately - no waiting
    ///         for utterance completion</item>
    ///   <item>When contextWords has ≥ 2 entries, trigram [w2, w1 → completedWord]
    ///         is recorded</item>
    ///   <item>When contextWords has ≥ 3 entries, quadgram [w3, w2, w1 →
    ///         completedWord] is recorded</item>
    /// </list>
    ///
    /// Function words are filtered: they don't add personalisation signal and would
    /// crowd out content-word associations.</para>
    /// </summary>
    /// <param name="contextWords">
    /// The words spoken BEFORE <paramref name="completedWord"/>, oldest first.
    /// Pass null when this is the first word of a new utterance.
    /// </param>
    /// <param name="completedWord">The word that was just spoken (normalized here).</param>
    public void RecordWordInContext(IReadOnlyList<string>? contextWords, string completedWord)
    {
        // An empty word is ignored before normalising, so it never marks the store dirty.
        if (string.IsNullOrEmpty(completedWord)) return;

        var norm = WordNormalizer.Normalize(completedWord);
        if (norm == null) return;

        // Bigram: [previous word] -> completedWord
        if (contextWords != null && contextWords.Count >= 1)
        {
            // Context is oldest first, so the last entry is the word spoken just before
            // completedWord.
            var prev = WordNormalizer.Normalize(contextWords[^1]);
            if (prev != null && (IsContentWord(prev) || IsContentWord(norm)))
                AddEntry(_bigrams, prev, norm, 1, increment: true);

            // Trigram: [prev-prev, prev] -> completedWord
            if (contextWords.Count >= 2)
            {
                var prevPrev = WordNormalizer.Normalize(contextWords[contextWords.Count - 2]);
                // prev is checked again because the bigram branch above only guards its own add.
                if (prev != null && prevPrev != null && (IsContentWord(prevPrev) || IsContentWord(prev)))
                {
                    string key = prevPrev + "\t" + prev;
                    AddEntry(_trigrams, key, norm, 1, increment: true);
                }

                // Quadgram: [w3, w2, w1] -> completedWord
                if (contextWords.Count >= 3)
                {
                    var w3 = WordNormalizer.Normalize(contextWords[contextWords.Count - 3]);
                    if (prev != null && prevPrev != null && w3 != null && (IsContentWord(w3) || IsContentWord(prevPrev)))
                    {
                        string key = w3 + "\t" + prevPrev + "\t" + prev;
                        AddEntry(_quadgrams, key, norm, 1, increment: true);
                    }
                }
            }
        }

        // Set whenever completedWord normalised, even with no context or all entries filtered.
        _dirty = true;
    }

    /// <summary>
    /// Persist in-memory changes back to the user's disk files.
    /// Prunes the store to stay within MaxEntries caps before saving.
    /// Safe to call multiple times; only writes when dirty.
    /// </summary>
    public void Save()
    {
        // Nothing is written before a successful Load has chosen a locale.
        if (!_dirty || string.IsNullOrEmpty(_basePath) || string.IsNullOrEmpty(_loadedLocale)) return;
        // Cleared before writing, so a failed write is not retried by the next Save call unless
        // new words are recorded.
        _dirty = false;

        // Pruning happens in memory too, so dropped entries also vanish from the current session's
        // predictions.
        PruneStore(_bigrams, MaxBigramEntries);
        PruneStore(_trigrams, MaxTrigramEntries);
        PruneStore(_quadgrams, MaxQuadgramEntries);

        try
        {
            var dir = Path.Combine(_basePath, _loadedLocale!);
            // The locale directory may not exist yet for a new user; it is created on the first
            // write.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // Each line is key, word and count joined by tabs; multi-word keys already contain
            // tabs, so column counts match what Load expects.
            SaveStore(_bigrams, Path.Combine(dir, "user_bigrams.tsv"),
                (key, word, cnt, sw) => sw.WriteLine(key + "\t" + word + "\t" + cnt));
            SaveStore(_trigrams, Path.Combine(dir, "user_trigrams.tsv"),
                (key, word, cnt, sw) => sw.WriteLine(key + "\t" + word + "\t" + cnt));
            SaveStore(_quadgrams, Path.Combine(dir, "user_quadgrams.tsv"),
                (key, word, cnt, sw) => sw.WriteLine(key + "\t" + word + "\t" + cnt));
        }
        catch
        {
            // Save failures are non-fatal - the user simply loses personalisation for this session.
        }
    }

    // =========================================================================
    // Private helpers
    // =========================================================================

    private static List<ScoredWord> GetTopEntries(
        Dictionary<string, Dictionary<string, int>> store, string key, int count, string source)
    {
        // A missing or emptied context returns an empty list, which lets GetNextWords fall back to
        // a shorter context.
        if (!store.TryGetValue(key, out var entries) || entries.Count == 0)
            return new List<ScoredWord>();

        // Entries are ranked by count; the score is ln(count + 1).
        var sorted = new List<KeyValuePair<string, int>>(entries);
        // Sorted descending by count; ties keep no guaranteed order.
        sorted.Sort((a, b) => b.Value.CompareTo(a.Value));

        var result = new List<ScoredWord>(Math.Min(sorted.Count, count));
        for (var i = 0; i < sorted.Count && result.Count < count; i++)
        {
            // Counts below the threshold are skipped without stopping the loop, since later
            // entries are never higher.
            if (sorted[i].Value < MinActivationCount) continue;
            // Log scaling dampens large counts, e.g. count 1 scores about 0.69 and count 99 about
            // 4.6.
            var score = Math.Log(sorted[i].Value + 1);
            result.Add(new ScoredWord(sorted[i].Key, score, source));
        }

        return result;
    }

    private System.Collections.Generic.HashSet<string> LoadFunctionWordsFilter(string locale)
    {
        if (!string.IsNullOrEmpty(_seedDataPath))
        {
            var filterPath = Path.Combine(_seedDataPath, locale, "function_words_filter.txt");
            if (File.Exists(filterPath))
            {
                var set = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (var w in File.ReadLines(filterPath))
                    {
                        var t = w.Trim();
                        // Blank lines and lines starting with '#' are treated as comments and
                        // skipped.
                        if (!string.IsNullOrEmpty(t) && !t.StartsWith('#')) set.Add(t);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger?.LogWarning(ex, "UserNgramProvider: failed reading function_words_filter.txt");
                }

                // A file with no usable words is treated like a missing file, giving the same
                // empty filter.
                if (set.Count > 0) return set;
            }
        }

        // No usable file found - fall back to an empty set.
        // An empty filter is safe: it keeps all words.
        return new System.Collections.Generic.HashSet<string>(
            StringComparer.OrdinalIgnoreCase);
    }

    private static void AddEntry(
        Dictionary<string, Dictionary<string, int>> store,
        string key, string word, int count, bool increment = false)
    {
        // Inner dictionaries are case-insensitive like the outer one, so "Pizza" and "pizza" share
        // a count.
        if (!store.TryGetValue(key, out var innerDict))
        {
            innerDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            store[key] = innerDict;
        }

        // Without increment the count replaces any existing value, as Load does when setting
        // values from a file.
        if (increment && innerDict.TryGetValue(word, out var existing))
            innerDict[word] = existing + count;
        else
            innerDict[word] = count;
    }

    private void LoadFile(string path, int expectedParts, Action<string[], int> handler)
    {
        // A missing file is normal for a new user and leaves the store empty.
        if (!File.Exists(path)) return;

        // Apply recency decay: entries from files that haven't been written to in
        // many days are down-weighted so content words the user once typed
        // constantly don't permanently crowd out newer vocabulary. Half-life ~140
        // days. Files written today see no decay; a year-old user history keeps
        // ~15% weight.
        var decay = ComputeDailyDecay(path);

        try
        {
            foreach (var line in File.ReadLines(path))
            {
                var parts = line.Split('\t');
                // The count is always the last column; malformed rows or unparsable counts are
                // silently skipped.
                if (parts.Length == expectedParts && Int32.TryParse(parts[^1], out var count))
                {
                    // Decayed counts never drop below 1, so old entries fade but are not lost at
                    // load, e.g. 3 * 0.15 rounds to 0 and is raised to 1.
                    var decayed = Math.Max(1, (int)Math.Round(count * decay));
                    // Decay is applied on each load and Save rewrites the reduced counts, so it
                    // compounds across load/save cycles.
                    handler(parts, decayed);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning(ex, "UserNgramProvider: failed reading {Path}", path);
        }
    }

    private static double ComputeDailyDecay(string path)
    {
        try
        {
            var ageWritten = File.GetLastWriteTimeUtc(path);
            // Whole days only; a file written under 24 hours ago gets no decay.
            var days = (int)(DateTime.UtcNow - ageWritten).TotalDays;
            if (days <= 0) return 1.0;
            // ~140-day half-life: decay^140 = 0.5  =>  decay = e^(-0.005)
            // Represent as a per-call Math.Pow rather than pre-computing.
            return Math.Pow(0.995, days);
        }
        catch
        {
            // Any failure to read the timestamp means no decay rather than losing counts.
            return 1.0;
        }
    }

    /// <summary>
    /// Write a store to <paramref name="path"/>.
    /// <paramref name="writeEntry"/> serializes each (key, word, count) triple to the
    /// stream writer.
    /// </summary>
    private static void SaveStore(
        Dictionary<string, Dictionary<string, int>> store, string path,
        Action<string, string, int, StreamWriter> writeEntry)
    {
        // The file is overwritten completely, so entries removed by pruning disappear from disk.
        using var sw = new StreamWriter(path, append: false, System.Text.Encoding.UTF8);
        foreach (var kvp in store)
            foreach (var entry in kvp.Value)
                writeEntry(kvp.Key, entry.Key, entry.Value, sw);
    }

    /// <summary>
    /// Remove the lowest-count entries until the store is within <paramref name="maxEntries"/>.
    /// Called before every Save() so disk files stay bounded.
    /// </summary>
    private static void PruneStore(Dictionary<string, Dictionary<string, int>> store, int maxEntries)
    {
        var total = 0;
        foreach (var kvp in store)
            total += kvp.Value.Count;

        // The cap counts (context, nextWord) pairs across all contexts, not context keys.
        if (total <= maxEntries) return;

        // Collect all (key, word, count) tuples, sort descending, keep top N
        var all = new List<(string Key, string Word, int Count)>();
        foreach (var kvp in store)
            foreach (var e in kvp.Value)
                all.Add((kvp.Key, e.Key, e.Value));

        // Ties at the cut-off are broken by unsorted order, so which equal-count entries survive
        // is not fixed.
        all.Sort((a, b) => b.Count.CompareTo(a.Count));

        var keep = new HashSet<(string, string)>();
        for (var i = 0; i < Math.Min(maxEntries, all.Count); i++)
            keep.Add((all[i].Key, all[i].Word));

        var removeKeys = new List<string>();
        foreach (var kvp in store)
        {
            var removeWords = new List<string>();
            foreach (var e in kvp.Value)
                if (!keep.Contains((kvp.Key, e.Key)))
                    removeWords.Add(e.Key);
            foreach (var w in removeWords)
                kvp.Value.Remove(w);
            // Contexts left with no next words are removed so GetTopEntries never finds an empty
            // entry.
            if (kvp.Value.Count == 0)
                removeKeys.Add(kvp.Key);
        }

        foreach (var k in removeKeys)
            store.Remove(k);
    }
}
