using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brevity;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.Prediction;

/// <summary>
/// <see cref="IVocabularyProvider"/> backed by the running application's
/// active <see cref="LemmaBoss"/> (<see cref="LWDataManager.ActiveLemmaBoss"/>).
///
/// This provider does NOT construct its own LemmaBoss. It scans the active
/// boss's parteme list for candidates and persists per-locale user word
/// frequencies.
/// </summary>
public class BrevityVocabularyProvider : IVocabularyProvider
{
    private readonly string _userDataPath;
    private readonly string _seedDataPath;
    private readonly ILogger _logger;

    // Lazy cache of the active LemmaBoss's partemes, sorted by descending
    // frequency. Serving short prefixes from it avoids an LW query, which is
    // the main fast path for one- and two-letter prefixes.
    private List<Parteme>? _topCandidatesCache;

    // Track which locale's data we have loaded, so subsequent Load() calls
    // can short-circuit on the same locale.
    private string? _loadedLocale;

    // User frequency is persisted per locale across sessions
    private readonly Dictionary<string, int> _userFrequency = new(StringComparer.OrdinalIgnoreCase);
    private bool _dirty;

    private const int MaxUserFrequencyEntries = 2000;

    // Tuning data loaded from seed data files
    private Dictionary<string, double> _posTagPenalties = new(StringComparer.OrdinalIgnoreCase);
    private List<string> _inflectionHintSuffixes = new();

    /// <summary>
    /// A null or empty seed path means no POS penalties and no inflection hints; a null or empty
    /// user path means usage counts are neither loaded nor saved.
    /// </summary>
    public BrevityVocabularyProvider(
        string userDataPath,
        string? seedDataPath = null,
        ILogger? logger = null)
    {
        _userDataPath = userDataPath;
        _seedDataPath = seedDataPath;
        _logger = logger;
    }

    public bool HasLocale(string locale)
    {
        // With the single-LemmaBoss design every locale shares one dictionary.
        // Call Load first to ensure the boss is active.
        return LWDataManager.ActiveLemmaBoss?.PartemeList != null;
    }

    /// <summary>
    /// Reloading the same locale is a no-op only once the cache is built; otherwise all per-locale
    /// state is reset and read again.
    /// </summary>
    public bool Load(string locale)
    {
        if (locale == _loadedLocale && _topCandidatesCache != null)
        {
            return true;
        }

        // Flush previous locale's user words before switching
        if (_dirty)
        {
            Save();
        }

        _loadedLocale = locale;
        // Cleared before the warm starts so BuildTopCandidatesCache's null check lets the new
        // build publish.
        _topCandidatesCache = null;
        _userFrequency.Clear();
        _dirty = false;

        _posTagPenalties = LoadCandidatePenalties(locale);
        _inflectionHintSuffixes = LoadInflectionHintSuffixes(locale);

        LoadUserFrequency();

        // Kick a fire-and-forget warm of the top-candidates cache so the first
        // user keystroke doesn't pay the cost of the full scan + sort. The
        // cache is published under a lock once the scan is complete.
        WarmTopCandidatesCacheAsync(locale);

        return LWDataManager.ActiveLemmaBoss?.PartemeList != null;
    }

    /// <summary>
    /// Returns at most count words, highest score first; a null boss or empty prefix gives an empty
    /// list.
    /// </summary>
    public IReadOnlyList<ScoredWord> GetCandidatesByPrefix(string prefix, int count)
    {
        LemmaBoss? boss = LWDataManager.ActiveLemmaBoss;
        if (boss == null || string.IsNullOrEmpty(prefix))
        {
            return new List<ScoredWord>();
        }

        // For 1-2 char prefixes, serve from the pre-computed top-N cache
        // instead of a full dictionary enumeration. For 3+ chars the LW query
        // is fine.
        if (prefix.Length <= 2)
        {
            return GetCandidatesByPrefixFromCache(prefix, count);
        }

        List<Parteme> partemes = boss.GetInexactPartemeListFromStem(prefix);

        // Query the case-flipped variant too: lowercased when the user typed
        // a capital first letter, title-cased otherwise, so candidates stored
        // under the other casing are found as well.
        if (prefix.Length > 0)
        {
            // Example: "The" also queries "the", and "the" also queries "The". The list may then
            // hold duplicates, which the seen set removes.
            string lowered = char.IsUpper(prefix[0])
                ? prefix.ToLower()
                : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(prefix);
            List<Parteme> alt = boss.GetInexactPartemeListFromStem(lowered);
            if (alt.Count > 0)
            {
                partemes.AddRange(alt);
            }
        }

        var results = new List<ScoredWord>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var parteme in partemes)
        {
            if (string.IsNullOrEmpty(parteme.Lemma))
            {
                continue;
            }

            // Filter out candidates that are not real matches. The Brevity dictionary
            // includes standalone letter "words" (i, a, h, o, etc.), abbreviations,
            // and multi-word expressions. For prefix completion we want proper
            // standalone vocabulary words only.
            // Skip if lemma is shorter than the prefix — not a real completion
            if (parteme.Lemma.Length < prefix.Length)
            {
                continue;
            }
            // Skip if lemma doesn't actually start with prefix
            if (!parteme.Lemma.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // Skip stored multi-word expressions (space-containing lemmas)
            if (ContainsWhitespace(parteme.Lemma))
            {
                continue;
            }
            // Skip non-word POS types: Character, Abbreviation, Expression
            if (parteme.POS == PartOfSpeech.Letter
                || parteme.POS == PartOfSpeech.Abbreviation
                || parteme.POS == PartOfSpeech.Phrase)
            {
                continue;
            }

            // The seen set ignores case, so "Apple" and "apple" produce one candidate, whichever
            // comes first.
            if (seen.Contains(parteme.Lemma))
            {
                continue;
            }
            seen.Add(parteme.Lemma);

            double score = ComputeCandidateScore(parteme);
            if (parteme.Lemma.Equals(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // An exact match of the whole prefix outranks completions with similar scores.
                score += 2.0;
            }
            results.Add(new ScoredWord(parteme.Lemma, score, "brevity"));
        }

        // Fallback: if the bulk query found nothing and the prefix is at least
        // 3 chars long, try the exact-root, inflected-root and drop-last-char
        // lookups as a safety net.
        if (results.Count == 0 && prefix.Length >= 3)
        {
            if (!seen.Contains(prefix))
            {
                List<Parteme> rootList = boss.GetRootPartemeList(prefix, false);
                if (rootList != null && rootList.Count > 0)
                {
                    seen.Add(prefix);
                    // The prefix itself is offered when it is an exact root, scored from the first
                    // matching entry plus 1.0.
                    results.Add(new ScoredWord(prefix, ComputeCandidateScore(rootList[0]) + 1.0, "brevity"));
                }
            }

            // Inflection hint: add root+suffix combos for the suffixes listed
            // in the locale's seed data, using an exact-match root lookup
            // without phonology.
            foreach (var suffix in _inflectionHintSuffixes)
            {
                string inflected = prefix + suffix;
                if (seen.Contains(inflected))
                {
                    continue;
                }
                List<Parteme> inflectedList = boss.GetRootPartemeList(inflected, false);
                if (inflectedList != null && inflectedList.Count > 0)
                {
                    seen.Add(inflected);
                    results.Add(new ScoredWord(inflected, ComputeCandidateScore(inflectedList[0]) + 1.0, "brevity"));
                }
            }

            // Example: "helo" also tries stem "hel", which can bring in "hello". These items get
            // no prefix bonus.
            string droppedLast = prefix.Substring(0, prefix.Length - 1);
            var alternatives = boss.GetInexactPartemeListFromStem(droppedLast);
            foreach (var parteme in alternatives)
            {
                if (string.IsNullOrEmpty(parteme.Lemma))
                {
                    continue;
                }
                if (parteme.Lemma.Length < droppedLast.Length)
                {
                    continue;
                }
                if (!parteme.Lemma.StartsWith(droppedLast, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (ContainsWhitespace(parteme.Lemma))
                {
                    continue;
                }
                if (parteme.POS == PartOfSpeech.Letter
                    || parteme.POS == PartOfSpeech.Abbreviation
                    || parteme.POS == PartOfSpeech.Phrase)
                {
                    continue;
                }
                if (seen.Contains(parteme.Lemma))
                {
                    continue;
                }
                seen.Add(parteme.Lemma);
                results.Add(new ScoredWord(parteme.Lemma, ComputeCandidateScore(parteme), "brevity"));
            }
        }

        // Sorted by score, descending. List.Sort is not stable, so ties may come back in any
        // order.
        results.Sort((a, b) => b.Score.CompareTo(a.Score));

        if (results.Count <= count)
        {
            return results;
        }

        return results.GetRange(0, count);
    }

    // Fast path for 1-2 char prefixes: scan the frequency-sorted cache in-memory
    // instead of round-tripping to Brevity's partition index.
    private IReadOnlyList<ScoredWord> GetCandidatesByPrefixFromCache(string prefix, int count)
    {
        EnsureTopCandidatesCache();
        if (_topCandidatesCache == null || _topCandidatesCache.Count == 0)
        {
            return new List<ScoredWord>();
        }

        var results = new List<ScoredWord>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The cache is sorted by frequency, so the first matches found are the most frequent ones.
        foreach (var parteme in _topCandidatesCache)
        {
            if (string.IsNullOrEmpty(parteme.Lemma)
                || parteme.Lemma.Length < prefix.Length
                || !parteme.Lemma.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || ContainsWhitespace(parteme.Lemma)
                || IsExcludedPOS(parteme.POS)
                || seen.Contains(parteme.Lemma))
            {
                continue;
            }
            seen.Add(parteme.Lemma);

            double score = ComputeCandidateScore(parteme);
            results.Add(new ScoredWord(parteme.Lemma, score, "brevity"));

            // Soft cap: 2x scan window beyond requested count gives the sort
            // enough headroom to pick truly top results without doing the full
            // scan every keystroke.
            if (results.Count >= count * 2)
            {
                break;
            }
        }

        results.Sort((a, b) => b.Score.CompareTo(a.Score));

        if (results.Count <= count)
        {
            return results;
        }
        return results.GetRange(0, count);
    }

    public IReadOnlyList<ScoredWord> GetTopCandidates(int count)
    {
        EnsureTopCandidatesCache();
        if (_topCandidatesCache == null || _topCandidatesCache.Count == 0)
        {
            return new List<ScoredWord>();
        }

        // The cache is frequency-sorted already, so rescoring the first
        // count*4 entries is enough to pick the top results.
        int window = Math.Min(count * 4, _topCandidatesCache.Count);
        var window_slice = _topCandidatesCache.GetRange(0, window);

        // Initial capacity is only a hint; the list grows to the full window.
        var results = new List<ScoredWord>(Math.Min(window_slice.Count, count));
        foreach (var parteme in window_slice)
        {
            double score = ComputeCandidateScore(parteme);
            results.Add(new ScoredWord(parteme.Lemma, score, "brevity"));
        }

        results.Sort((a, b) => b.Score.CompareTo(a.Score));
        if (results.Count <= count)
        {
            return results;
        }
        return results.GetRange(0, count);
    }

    public void RecordUsage(string word)
    {
        if (string.IsNullOrWhiteSpace(word))
        {
            return;
        }
        // Keys are stored normalized, while scoring looks them up with ToLower; the two match only
        // when Normalize produces the lowercase form.
        string? key = WordNormalizer.Normalize(word);
        if (key is null)
        {
            return; // OOV-safe — never persist null keys
        }
        if (_userFrequency.TryGetValue(key, out int current))
        {
            _userFrequency[key] = current + 1;
        }
        else
        {
            _userFrequency[key] = 1;
        }
        _dirty = true;
    }

    public void Save()
    {
        if (!_dirty || string.IsNullOrEmpty(_userDataPath) || string.IsNullOrEmpty(_loadedLocale))
        {
            return;
        }
        // The flag is cleared before writing, so a failed write is logged but not retried until
        // another RecordUsage call.
        _dirty = false;

        // Cap at MaxUserFrequencyEntries — keep the most-used
        if (_userFrequency.Count > MaxUserFrequencyEntries)
        {
            var topEntries = _userFrequency
                .OrderByDescending(kvp => kvp.Value)
                .Take(MaxUserFrequencyEntries)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, _userFrequency.Comparer);
            _userFrequency.Clear();
            foreach (var kvp in topEntries)
            {
                _userFrequency[kvp.Key] = kvp.Value;
            }
        }

        try
        {
            string locale = _loadedLocale!;
            string localeDir = Path.Combine(_userDataPath, locale);
            if (!Directory.Exists(localeDir))
            {
                Directory.CreateDirectory(localeDir);
            }
            string path = Path.Combine(localeDir, "user_word_frequency.tsv");
            // The file is overwritten completely each time, one "word<TAB>count" line per entry.
            using var writer = new StreamWriter(path, false, Encoding.UTF8);
            foreach (var kvp in _userFrequency)
            {
                writer.WriteLine($"{kvp.Key}\t{kvp.Value}");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning(ex, "BrevityVocabularyProvider: failed writing user_word_frequency.tsv");
        }
    }

    // --- Scoring ---

    private double ComputeCandidateScore(Parteme parteme)
    {
        // Normalize frequency (Brevity 'Frequency' is a raw count; scale to reasonable range)
        double freqScore = Math.Min(parteme.Frequency / 100.0, 10.0);

        // Recency/user affinity boost
        double userBoost = 0;
        if (_userFrequency.TryGetValue(parteme.Lemma.ToLower(), out int userCount))
        {
            // Example: 4 uses give +2.0; 10 or more uses cap at +5.0.
            userBoost = Math.Min(userCount * 0.5, 5.0);
        }

        // Data-driven POS/tag penalties: check generic POS tags
        double posPenalty = 0;
        // Any user usage switches off both the POS penalty and the rarity penalty.
        if (userBoost == 0)
        {
            string? posTag = GetGenericPosTag(parteme.POS);
            if (posTag != null && _posTagPenalties.TryGetValue(posTag, out var p))
            {
                posPenalty = p;
            }
            else if (parteme.POS == PartOfSpeech.ProperNoun)
            {
                posPenalty = -3.0;
            }
        }

        // Frequency penalty — suppress very rare words
        double offensivePenalty = 0;
        if (userBoost == 0)
        {
            if (parteme.Frequency < 30)
            {
                offensivePenalty = -3.0;  // Very rare words get heavy penalty
            }
            else if (parteme.Frequency < 80)
            {
                offensivePenalty = -1.5;  // Rare words get moderate penalty
            }
        }

        // Syllable brevity bonus — shorter words are easier for AAC users
        int syllables = GetSyllableCount(parteme);
        if (syllables == 0)
        {
            syllables = EstimateSyllables(parteme.Lemma);
        }
        // Example: 5 syllables give -0.6.
        double syllableBonus = (3 - syllables) * 0.3; // 1-syl: +0.6, 2-syl: +0.3, 3: 0, more: negative

        // Length penalty — very long words (>8 chars) are penalized regardless of syllables
        double lengthPenalty = 0;
        if (parteme.Lemma.Length > 8)
        {
            // Example: a 12-letter word loses (12 - 8) * 0.5 = 2.0.
            lengthPenalty = (parteme.Lemma.Length - 8) * -0.5;
        }

        return freqScore + userBoost + posPenalty + offensivePenalty + syllableBonus + lengthPenalty;
    }

    /// <summary>
    /// Map a specific Brevity POS code to a generic tag for penalty lookup.
    /// </summary>
    private static string? GetGenericPosTag(PartOfSpeech pos)
    {
        if (pos == PartOfSpeech.ProperNoun) return "PROPER_NOUN";
        if (pos == PartOfSpeech.Noun) return "NOUN";
        if (pos == PartOfSpeech.Adjective) return "ADJECTIVE";
        if (pos == PartOfSpeech.Adverb) return "ADVERB";
        if (pos == PartOfSpeech.Verb) return "VERB";
        return null;
    }

    /// <summary>
    /// Load POS tag penalties from candidate_penalties.tsv seed file.
    /// Format: TAG<tab>penalty
    /// If the file is missing, returns empty dict (no penalties) — no hardcoded fallback.
    /// </summary>
    private Dictionary<string, double> LoadCandidatePenalties(string locale)
    {
        var result = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrEmpty(_seedDataPath))
        {
            return result;
        }

        string path = Path.Combine(_seedDataPath, locale, "candidate_penalties.tsv");
        if (!File.Exists(path))
        {
            return result;
        }

        try
        {
            foreach (var line in File.ReadLines(path))
            {
                // Blank lines, lines starting with "#", lines without a tab and unparsable numbers
                // are skipped; a repeated tag keeps the last value.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                {
                    continue;
                }
                var parts = line.Split('\t');
                if (parts.Length < 2)
                {
                    continue;
                }
                var tag = parts[0].Trim();
                // The invariant culture makes "-1.5" parse the same whatever the system locale is.
                if (double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var penalty))
                {
                    result[tag] = penalty;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning(ex, "BrevityVocabularyProvider: failed reading candidate_penalties.tsv");
        }

        return result;
    }

    /// <summary>
    /// Load inflection hint suffixes from inflection_hint_suffixes.txt seed file.
    /// One suffix per line. Empty if file missing — no hardcoded fallback.
    /// </summary>
    private List<string> LoadInflectionHintSuffixes(string locale)
    {
        if (string.IsNullOrEmpty(_seedDataPath))
        {
            return new List<string>();
        }

        string path = Path.Combine(_seedDataPath, locale, "inflection_hint_suffixes.txt");
        if (!File.Exists(path))
        {
            return new List<string>();
        }

        var result = new List<string>();
        try
        {
            foreach (var line in File.ReadLines(path))
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#"))
                {
                    continue;
                }
                // Suffix order is kept and decides which inflected forms get into the results
                // before the fallback's stem results.
                result.Add(trimmed);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning(ex, "BrevityVocabularyProvider: failed reading inflection_hint_suffixes.txt");
        }

        return result;
    }

    /// <summary>
    /// Estimate syllable count from the spelling when Phonologies is unavailable.
    /// Counts vowel groups as a proxy for syllables.
    /// </summary>
    private static int EstimateSyllables(string word)
    {
        if (string.IsNullOrEmpty(word))
        {
            // Never returns less than 1, so an empty or vowel-less word counts as one syllable.
            return 1;
        }
        int count = 0;
        bool prevIsVowel = false;
        string lower = word.ToLower();
        for (int i = 0; i < lower.Length; i++)
        {
            bool isVowel = "aeiouy".IndexOf(lower[i]) >= 0;
            if (isVowel && !prevIsVowel)
            {
                count++;
            }
            prevIsVowel = isVowel;
        }
        // Silent-e adjustment
        if (count > 1 && lower.Length > 2
            && lower[lower.Length - 1] == 'e'
            && "aeiouy".IndexOf(lower[lower.Length - 2]) < 0)
        {
            count--;
        }
        return Math.Max(count, 1);
    }

    // --- Helpers ---

    private void EnsureTopCandidatesCache()
    {
        if (_topCandidatesCache != null)
        {
            return;
        }
        BuildTopCandidatesCache(_loadedLocale);
    }

    /// <summary>
    /// Runs both on the background warm and synchronously on a cache miss, so the scan can happen
    /// twice; only the first build to reach the lock is kept.
    /// </summary>
    private void BuildTopCandidatesCache(string? locale)
    {
        LemmaBoss? boss = LWDataManager.ActiveLemmaBoss;
        if (boss?.PartemeList == null)
        {
            return;
        }

        var scored = new List<Parteme>();
        foreach (var parteme in boss.PartemeList)
        {
            if (string.IsNullOrEmpty(parteme.Lemma) || ContainsWhitespace(parteme.Lemma))
            {
                continue;
            }
            if (IsExcludedPOS(parteme.POS))
            {
                continue;
            }
            scored.Add(parteme);
        }

        // Sorted by raw frequency only; user boosts are applied later, at query time.
        scored.Sort((a, b) => b.Frequency.CompareTo(a.Frequency));

        // Publish atomically only if we're still on the same locale — if the
        // user switched locales while we were scanning, discard this build.
        lock (_cacheLock)
        {
            // A build started for an older locale is dropped, and an already published cache is
            // never replaced.
            if (_loadedLocale == locale && _topCandidatesCache == null)
            {
                _topCandidatesCache = scored;
            }
        }
    }

    private void WarmTopCandidatesCacheAsync(string? locale)
    {
        // The task is not awaited; exceptions are logged here so they never surface as unobserved
        // task failures.
        _ = Task.Run(() =>
        {
            try
            {
                BuildTopCandidatesCache(locale);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "BrevityVocabularyProvider: cache warm failed");
            }
        });
    }

    private void LoadUserFrequency()
    {
        if (string.IsNullOrEmpty(_userDataPath) || string.IsNullOrEmpty(_loadedLocale))
        {
            return;
        }
        string path = Path.Combine(_userDataPath, _loadedLocale, "user_word_frequency.tsv");
        if (!File.Exists(path))
        {
            return;
        }
        try
        {
            foreach (var line in File.ReadLines(path))
            {
                var parts = line.Split('\t');
                // Lines that do not have exactly two tab-separated fields with an integer count
                // are ignored.
                if (parts.Length == 2 && int.TryParse(parts[1], out int count))
                {
                    _userFrequency[parts[0]] = count;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning(ex, "BrevityVocabularyProvider: failed reading user_word_frequency.tsv");
        }
    }

    private static int GetSyllableCount(Parteme parteme)
    {
        if (parteme.Phonologies == null || parteme.Phonologies.Length == 0)
        {
            return 0;
        }
        foreach (var phonology in parteme.Phonologies)
        {
            // The root pronunciation's syllable count wins; otherwise the first entry is used.
            // Zero tells the caller to estimate from spelling.
            if (phonology.IsRoot)
            {
                return phonology.SyllableCount;
            }
        }
        return parteme.Phonologies[0].SyllableCount;
    }

    private static bool IsExcludedPOS(PartOfSpeech pos)
    {
        return pos == PartOfSpeech.Letter
            || pos == PartOfSpeech.Abbreviation
            || pos == PartOfSpeech.Phrase
            || pos == PartOfSpeech.Contraction;
    }

    private static bool ContainsWhitespace(string s)
    {
        int count = s.Length;
        for (int i = 0; i < count; i++)
        {
            if (char.IsWhiteSpace(s[i]))
            {
                return true;
            }
        }
        return false;
    }

    private readonly object _cacheLock = new();
}
