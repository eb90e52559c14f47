/*
 * Suggests next words from grammar rather than from observed word sequences. Load finds a locale
 * folder and reads the transition table, trigger words, word lists and context patterns into
 * dictionaries. GetNextWords then picks the part-of-speech categories allowed after the last
 * context word and fills them with frequency-ranked lemmas from the active LemmaBoss.
 * GetContextPatternScore separately maps the last word and a candidate to coarse tags and looks up
 * a score for that pair. Load must succeed before either method returns anything, and it clears
 * the three caches whenever it actually reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brevity;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.Prediction
{
    /// <summary>
    /// Word prediction provider that uses grammatical knowledge (POS transitions)
    /// from Brevity to suggest words based on what POS categories can follow
    /// the previous word. This is the structural prediction layer: it knows what
    /// categories should follow what categories but has no preference among
    /// same-POS words in context.
    ///
    /// Data is loaded from locale files under the data folder's {locale}/ directory:
    ///   pos_transitions.tsv — which PartOfSpeech values can follow each POS
    ///   function_words.tsv — trigger words followed by a verb in a given inflection
    ///   determiners.txt — determiner words (followed by adjectives and nouns)
    ///   intensifiers.txt — intensifier words (followed by adjectives)
    ///   linking_verbs.txt — linking verbs (followed by adjectives and adverbs)
    ///   context_patterns.tsv — context tag, candidate tag, score
    /// </summary>
    public class PosTransitionNgramProvider : INgramProvider, IContextPatternScorer
    {
        /// <summary>
        /// Root folder holding one subfolder per locale; null or empty makes every locale
        /// unresolvable.
        /// </summary>
        private readonly string _dataBasePath;
        private readonly ILogger _logger;
        /// <summary>
        /// Locale requested by the last reloading Load call, compared on the next call to skip
        /// reloading.
        /// </summary>
        private string _loadedLocale;
        /// <summary>
        /// Folder actually used for that locale, which may be the base-language folder, such as
        /// "en" for "en-US".
        /// </summary>
        private string _resolvedLocalePath;

        // POS transitions: fromPOS -> list of valid toPOS values
        private Dictionary<PartOfSpeech, PartOfSpeech[]> _posTransitions = new();

        // Function words: specific words after which a verb inflection should appear
        // Key: trigger word, Value: target inflection (null = base form)
        private Dictionary<string, string> _verbInflectionAfterWord = new(StringComparer.OrdinalIgnoreCase);

        // Simple word lists (one word per line)
        private HashSet<string> _determinerWords = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Words after which adjectives are suggested; also used as the "INTENSIFIER" context tag.
        /// </summary>
        private HashSet<string> _intensifierWords = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Words after which adjectives and adverbs are suggested; checked before determiners and
        /// intensifiers in both lookup paths.
        /// </summary>
        private HashSet<string> _linkingVerbs = new(StringComparer.OrdinalIgnoreCase);

        // Context patterns: ContextTag -> (CandidateTag -> score)
        private Dictionary<string, Dictionary<string, double>> _contextPatterns = new(StringComparer.OrdinalIgnoreCase);

        // Cache for inflected verb forms (key: target inflection, "VB" for base form)
        private readonly Dictionary<string, List<ScoredWord>> _inflectedVerbCache = new();

        // Cache for POS label expansion (key: bitmask of allowed POS values)
        private readonly Dictionary<uint, List<ScoredWord>> _posLabelsCache = new();

        // Cache for candidate word → coarse tag lookup (for context pattern scoring)
        private readonly Dictionary<string, string> _candidateTagCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only stores its arguments; no file is read until Load.
        /// </summary>
        public PosTransitionNgramProvider(string dataBasePath, ILogger logger = null)
        {
            _dataBasePath = dataBasePath;
            _logger = logger;
        }

        public bool HasLocale(string locale)
        {
            // Uses the same folder rules as Load, so a true result means pos_transitions.tsv
            // exists for the locale or its base language.
            return ResolveLocalePath(locale) != null;
        }

        /// <summary>
        /// Reloads everything for a new locale and returns true only when at least one POS
        /// transition row was read.
        /// </summary>
        public bool Load(string locale)
        {
            // A repeat call for the same locale is a no-op, but only if transitions loaded last
            // time; an earlier empty load is retried.
            if (locale == _loadedLocale && _posTransitions.Count > 0)
                return true;

            // A null path leaves all previously loaded data and caches in place and returns false.
            string localePath = ResolveLocalePath(locale);
            if (localePath == null)
                return false;

            // The caches hold lists built from the previous locale's data, such as inflection keys
            // and determiner exclusions, so they are emptied before new data arrives.
            _inflectedVerbCache.Clear();
            _posLabelsCache.Clear();
            _candidateTagCache.Clear();

            _loadedLocale = locale;
            _resolvedLocalePath = localePath;

            // Load POS transitions
            _posTransitions = LoadPosTransitions(Path.Combine(localePath, "pos_transitions.tsv"));

            // Load function words
            _verbInflectionAfterWord = LoadFunctionWords(Path.Combine(localePath, "function_words.tsv"));

            // Load word lists
            _determinerWords = LoadWordList(Path.Combine(localePath, "determiners.txt"));
            // Each list file is optional; a missing file yields an empty set, and that rule is
            // skipped.
            _intensifierWords = LoadWordList(Path.Combine(localePath, "intensifiers.txt"));
            _linkingVerbs = LoadWordList(Path.Combine(localePath, "linking_verbs.txt"));

            // Load context patterns
            _contextPatterns = LoadContextPatterns(Path.Combine(localePath, "context_patterns.tsv"));

            // The other files may all be missing and Load still succeeds; only the transition
            // table decides the result.
            return _posTransitions.Count > 0;
        }


        /// <summary>
        /// Tries rules in a fixed order: trigger word, linking verb, determiner, intensifier, then
        /// the transition table for the last word's POS. The first rule that applies returns its
        /// result. All list lookups ignore case.
        /// </summary>
        public IReadOnlyList<ScoredWord> GetNextWords(IReadOnlyList<string> contextWords, int count)
        {
            // With no context there is nothing to base a transition on, so sentence starts get no
            // suggestions from this provider.
            if (contextWords == null || contextWords.Count == 0)
                return new List<ScoredWord>();

            if (_posTransitions.Count == 0)
                return new List<ScoredWord>();

            // The lemma data is read from a static manager on every call rather than held by this
            // provider.
            LemmaBoss lemmaBoss = PelteMex.LWData.LWDataManager.ActiveLemmaBoss;
            if (lemmaBoss?.PartemeList == null)
                return new List<ScoredWord>();

            // Only the most recent single word is used as context.
            string lastWord = contextWords[contextWords.Count - 1];

            // Trigger words: emit verbs in the inflection the trigger calls for.
            if (_verbInflectionAfterWord.TryGetValue(lastWord, out string modalInflection)) {
                // The trigger's inflection, or null for the base form, selects which verb forms
                // are built.
                var inflected = GetInflectedVerbLabels(lemmaBoss, modalInflection, count);
                // If no verb can be built in that inflection, control falls through to the
                // word-list and transition rules below.
                if (inflected.Count > 0) return inflected;
            }

            // Linking verbs → adjectives and adverbs, excluding determiners.
            if (_linkingVerbs.Contains(lastWord))
                return GetLabelsByPOS(lemmaBoss, lastWord,
                    new[] { PartOfSpeech.Adjective, PartOfSpeech.Adverb }, count, excludeWords: _determinerWords);
            // A word in both the linking-verb and determiner lists is handled only as a linking
            // verb, because that check runs first.
            if (_determinerWords.Contains(lastWord))
                return GetLabelsByPOS(lemmaBoss, lastWord,
                    new[] { PartOfSpeech.Adjective, PartOfSpeech.Noun }, count);
            // Intensifiers allow only adjectives, so nouns never follow, for example, a word
            // listed in intensifiers.txt.
            if (_intensifierWords.Contains(lastWord))
                return GetLabelsByPOS(lemmaBoss, lastWord,
                    new[] { PartOfSpeech.Adjective }, count);

            // Fallback: inferred POS from last word
            var rootPartemes = lemmaBoss.GetRootPartemeList(lastWord, false);
            // Retries in lowercase so a capitalized word such as a sentence-initial "The" still
            // finds its lemma.
            if (rootPartemes == null || rootPartemes.Count == 0)
                rootPartemes = lemmaBoss.GetRootPartemeList(lastWord.ToLower(), false);
            if (rootPartemes != null && rootPartemes.Count > 0)
            {
                // Only the first root parteme's POS is used, so a word with several possible
                // categories is treated as its first one.
                PartOfSpeech lastPOS = rootPartemes[0].POS;
                // A POS with no row in pos_transitions.tsv leads to the empty result below.
                if (_posTransitions.TryGetValue(lastPOS, out PartOfSpeech[] allowedPOS))
                    return GetLabelsByPOS(lemmaBoss, lastWord, allowedPOS, count);
            }

            // Reached when the word is unknown to the lemma data or its POS has no transition row.
            return new List<ScoredWord>();
        }
        /// <summary>
        /// Both members are empty: this provider learns nothing from typed text and has nothing to
        /// persist.
        /// </summary>
        public void RecordSequence(IReadOnlyList<string> words) { }
        public void Save() { }

        // ------------------------------------------------------------------
        // IContextPatternScorer — P(candidate tag | context tag)
        // ------------------------------------------------------------------

        /// <summary>
        /// Returns the pattern score for the candidate word's coarse tag following
        /// the last context word's tag, or 0 when no pattern applies.
        /// </summary>
        public double GetContextPatternScore(IReadOnlyList<string> contextWords, string candidateWord)
        {
            // Every early exit returns 0.0, so a missing pattern is indistinguishable from an
            // explicit zero score.
            if (_contextPatterns.Count == 0 || contextWords == null || contextWords.Count == 0)
                return 0.0;

            // Only the last context word is tagged; earlier words do not affect the score.
            string lastWord = contextWords[contextWords.Count - 1];
            // Most words get no tag, and then no pattern applies at all.
            string contextTag = GetContextTag(lastWord);
            if (contextTag == null)
                return 0.0;

            // The outer dictionary ignores case, so "Determiner" in the file matches the
            // "DETERMINER" tag.
            if (!_contextPatterns.TryGetValue(contextTag, out var candidateScores))
                return 0.0;

            // Candidate tags are cached per word, since this runs once for each candidate being
            // scored.
            string candidateTag = GetOrComputeCandidateTag(candidateWord);
            if (candidateTag == null)
                return 0.0;

            // For example, a row "DETERMINER, NOUN, 0.8" makes a noun after "the" score 0.8, when
            // "the" is in determiners.txt.
            if (!candidateScores.TryGetValue(candidateTag, out double score))
                return 0.0;

            return score;
        }

        /// <summary>
        /// Maps a word to its context-trigger tag, if it has one. Linking verbs,
        /// determiners, intensifiers, inflection triggers and prepositions are
        /// treated as triggers for what kinds of words tend to follow them.
        /// </summary>
        private string GetContextTag(string word)
        {
            // The checks run in priority order, so a word on several lists takes the first
            // matching tag.
            if (string.IsNullOrEmpty(word)) return null;

            if (_linkingVerbs.Contains(word)) return "LINKING_VERB";
            if (_determinerWords.Contains(word)) return "DETERMINER";
            if (_intensifierWords.Contains(word)) return "INTENSIFIER";
            // Every trigger word from function_words.tsv gets this tag, whatever inflection it
            // calls for.
            if (_verbInflectionAfterWord.ContainsKey(word)) return "MODAL_VERB";

            // Unlike GetNextWords, this lookup has no lowercase retry, so a capitalized
            // preposition may get no tag.
            LemmaBoss lemmaBoss = PelteMex.LWData.LWDataManager.ActiveLemmaBoss;
            if (lemmaBoss != null)
            {
                // Prepositions get a coarse tag for pattern lookup
                var partemes = lemmaBoss.GetRootPartemeList(word, false);
                // Only the first parteme's POS counts, matching the candidate tagging below.
                if (partemes?.Count > 0 && partemes[0].POS == PartOfSpeech.Preposition)
                    return "PREPOSITION";
            }

            // Other words: return null, meaning we don't have a pattern for this context
            return null;
        }

        /// <summary>
        /// Determines the coarse candidate tag for a given word (cached).
        /// </summary>
        private string GetOrComputeCandidateTag(string word)
        {
            if (string.IsNullOrEmpty(word)) return null;

            // Unknown words are stored with a null tag, and TryGetValue then returns that null, so
            // they are not looked up again.
            if (_candidateTagCache.TryGetValue(word, out string cached))
                return cached;

            LemmaBoss lemmaBoss = PelteMex.LWData.LWDataManager.ActiveLemmaBoss;
            // Nothing is cached in this case, so a later call with lemma data present still
            // computes the tag.
            if (lemmaBoss == null) return null;

            var partemes = lemmaBoss.GetRootPartemeList(word, false);
            if (partemes == null || partemes.Count == 0)
            {
                _candidateTagCache[word] = null;
                return null;
            }

            // Article maps to "DETERMINER" and Auxiliary to "MODAL_VERB", so candidate tags use
            // the same names as context tags. Any POS not listed gets null and scores 0.
            string tag = partemes[0].POS switch
            {
                PartOfSpeech.Adjective => "ADJECTIVE",
                PartOfSpeech.Adverb => "ADVERB",
                PartOfSpeech.Noun => "NOUN",
                PartOfSpeech.Verb => "VERB",
                PartOfSpeech.ProperNoun => "PROPER_NOUN",
                PartOfSpeech.Pronoun => "PRONOUN",
                PartOfSpeech.Preposition => "PREPOSITION",
                PartOfSpeech.Conjunction => "CONJUNCTION",
                PartOfSpeech.Article => "DETERMINER",
                PartOfSpeech.Auxiliary => "MODAL_VERB",
                _ => null
            };

            _candidateTagCache[word] = tag;
            return tag;
        }

        /// <summary>
        /// Builds verb candidates in the target inflection (base form when null),
        /// ordered by frequency and then by length. Irregular forms are used when
        /// available, otherwise the Brevity inflector is asked. Results are cached
        /// per inflection.
        /// </summary>
        private List<ScoredWord> GetInflectedVerbLabels(LemmaBoss lemmaBoss, string targetInflection, int count)
        {
            // The base form is cached under "VB" because a null dictionary key is not allowed.
            string cacheKey = targetInflection ?? "VB";
            if (_inflectedVerbCache.TryGetValue(cacheKey, out var cached))
            {
                // A cached list may be longer than count, so only its first count entries are
                // returned.
                return cached.Count <= count ? cached : cached.GetRange(0, count);
            }

            // May be null; then only irregular forms can supply inflected words.
            Inflector inflector = lemmaBoss.Inflector;
            var verbCandidates = new List<(string word, int frequency)>();

            foreach (Parteme parteme in lemmaBoss.PartemeList)
            {
                // Skips multiword lemmas and verbs with frequency 0 or 1.
                if (parteme.POS != PartOfSpeech.Verb ||
                    string.IsNullOrEmpty(parteme.Lemma) ||
                    ContainsWhitespace(parteme.Lemma) ||
                    parteme.Frequency <= 1)
                {
                    continue;
                }

                string inflectedForm;

                if (targetInflection == null)
                {
                    inflectedForm = parteme.Lemma;
                }
                else
                {
                    inflectedForm = null;
                    if (parteme.Irregulars != null)
                    {
                        foreach (var irr in parteme.Irregulars)
                        {
                            // The first allowed irregular form with the exact inflection name
                            // wins.
                            if (irr.InflectionType == targetInflection && !irr.IsDisallowed)
                            {
                                inflectedForm = irr.InflectedWord;
                                break;
                            }
                        }
                    }
                    if (inflectedForm == null && inflector != null)
                        inflectedForm = inflector.InflectRoot(parteme, "VB", targetInflection);
                    // A verb with no form in this inflection is left out rather than shown
                    // uninflected.
                    if (string.IsNullOrEmpty(inflectedForm))
                        continue;
                }

                verbCandidates.Add((inflectedForm, parteme.Frequency));
            }

            // Higher frequency first; among equal frequencies the shorter word comes first, for
            // example "go" before "walk".
            verbCandidates.Sort((a, b) =>
            {
                int freqCompare = b.frequency.CompareTo(a.frequency);
                if (freqCompare != 0)
                    return freqCompare;
                return a.word.Length.CompareTo(b.word.Length);
            });

            var labels = new List<ScoredWord>();
            var seenWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // At least 20 entries are stored, so later calls with a small count reuse the list. A
            // later call asking for more than was stored gets only the stored entries.
            int cacheLimit = Math.Max(count, 20);

            foreach (var (word, frequency) in verbCandidates)
            {
                if (labels.Count >= cacheLimit)
                    break;

                // Two lemmas with the same inflected form keep only the earlier entry, which has
                // the higher frequency.
                if (seenWords.Contains(word))
                    continue;

                seenWords.Add(word);
                // The score is frequency divided by 100 and is not capped, so frequency 250 gives
                // 2.5.
                labels.Add(new ScoredWord(word, frequency / 100.0, "pos-inflection"));
            }

            _inflectedVerbCache[cacheKey] = labels;
            return labels.Count <= count ? labels : labels.GetRange(0, count);
        }

        private List<ScoredWord> GetLabelsByPOS(LemmaBoss lemmaBoss, string lastWord, PartOfSpeech[] allowedCategories, int count, HashSet<string> excludeWords = null)
        {
            // Cache key: bitmask of allowed POS values + exclude flag
            uint posMask = 0;
            // Combines the category values with a bitwise OR into a cache key, so the same set of
            // categories reuses one list.
            foreach (var pos in allowedCategories)
                posMask |= (uint)pos;
            // Only whether a non-empty exclude set was given is recorded, not which words it
            // holds.
            if (excludeWords != null && excludeWords.Count > 0)
                posMask |= 0x80000000; // High bit distinguishes exclude variants

            if (!_posLabelsCache.TryGetValue(posMask, out var labels))
            {
                // Used for fast membership tests while scanning every parteme.
                var posSet = new HashSet<PartOfSpeech>(allowedCategories);
                var posPriority = new List<(string word, int posIndex, int frequency)>();

                foreach (var parteme in lemmaBoss.PartemeList)
                {
                    // Drops multiword lemmas, categories not requested, and non-word categories
                    // even if they were requested.
                    if (string.IsNullOrEmpty(parteme.Lemma) ||
                        ContainsWhitespace(parteme.Lemma) ||
                        !posSet.Contains(parteme.POS) ||
                        parteme.POS == PartOfSpeech.Punctuation ||
                        parteme.POS == PartOfSpeech.Emoticon ||
                        parteme.POS == PartOfSpeech.Phrase ||
                        parteme.POS == PartOfSpeech.Symbol)
                        continue;

                    if (excludeWords != null && excludeWords.Contains(parteme.Lemma))
                        continue;

                    // A category's position in the array is its priority. For {Adjective, Noun},
                    // every adjective ranks ahead of every noun, whatever the frequencies.
                    int posIdx = Array.IndexOf(allowedCategories, parteme.POS);
                    posPriority.Add((parteme.Lemma, posIdx, parteme.Frequency));
                }

                posPriority.Sort((a, b) =>
                {
                    if (a.posIndex != b.posIndex) return a.posIndex.CompareTo(b.posIndex);
                    int freqCompare = b.frequency.CompareTo(a.frequency);
                    if (freqCompare != 0) return freqCompare;
                    return a.word.Length.CompareTo(b.word.Length);
                });

                labels = new List<ScoredWord>();
                var seenWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // As with verbs, up to max(count, 20) unique lemmas are cached and later calls can
                // only trim that list.
                int cacheLimit = Math.Max(count, 20);
                foreach (var (word, _, frequency) in posPriority)
                {
                    if (labels.Count >= cacheLimit) break;
                    if (!seenWords.Contains(word))
                    {
                        seenWords.Add(word);
                        double pseudoScore = frequency / 100.0;
                        labels.Add(new ScoredWord(word, pseudoScore, "pos-transition"));
                    }
                }
                _posLabelsCache[posMask] = labels;
            }

            // The last word is filtered out here rather than in the cache, because one cached list
            // serves every last word with the same categories.
            var result = new List<ScoredWord>();
            foreach (var sw in labels)
            {
                if (result.Count >= count) break;
                // For example, if "very" is itself an adjective lemma in the cached list, it is
                // not suggested after "very".
                if (!sw.Word.Equals(lastWord, StringComparison.OrdinalIgnoreCase))
                    result.Add(sw);
            }
            return result;
        }

        // ------------------------------------------------------------------
        // Locale resolution
        // ------------------------------------------------------------------

        private string ResolveLocalePath(string locale)
        {
            // Either value missing means no locale folder can be found.
            if (string.IsNullOrEmpty(_dataBasePath) || string.IsNullOrEmpty(locale))
                return null;

            // A folder counts only if it contains pos_transitions.tsv; the folder alone is not
            // enough.
            string exactPath = Path.Combine(_dataBasePath, locale);
            if (Directory.Exists(exactPath) &&
                File.Exists(Path.Combine(exactPath, "pos_transitions.tsv")))
                return exactPath;

            // Falls back to the text before the first hyphen, so "en-US" tries "en". A leading
            // hyphen gives no fallback.
            int dash = locale.IndexOf('-');
            if (dash > 0)
            {
                string baseLang = locale.Substring(0, dash);
                string basePath = Path.Combine(_dataBasePath, baseLang);
                if (Directory.Exists(basePath) &&
                    File.Exists(Path.Combine(basePath, "pos_transitions.tsv")))
                    return basePath;
            }

            return null;
        }

        private Dictionary<string, Dictionary<string, double>> LoadContextPatterns(string filePath)
        {
            var patterns = new Dictionary<string, Dictionary<string, double>>(StringComparer.OrdinalIgnoreCase);
            // A missing file is not an error; pattern scoring then always returns 0.
            if (!File.Exists(filePath)) return patterns;

            try
            {
                foreach (string line in File.ReadLines(filePath))
                {
                    // Blank lines and lines starting with "#" are comments.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    var parts = line.Split('\t');
                    // Lines with fewer than three tab-separated columns are skipped, and extra
                    // columns are ignored.
                    if (parts.Length >= 3)
                    {
                        string contextTag = parts[0].Trim();
                        string candidateTag = parts[1].Trim();
                        // The invariant culture makes "0.8" parse the same on every machine;
                        // unparsable scores drop the line.
                        if (double.TryParse(parts[2].Trim(), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out double score))
                        {
                            if (!patterns.TryGetValue(contextTag, out var inner))
                            {
                                inner = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                                patterns[contextTag] = inner;
                            }
                            // A repeated context/candidate pair keeps the value from the last
                            // line.
                            inner[candidateTag] = score;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only I/O and access errors are caught; rows read before the failure are kept.
                _logger?.LogWarning(ex, "PosTransitionNgramProvider: failed reading context_patterns.tsv");
            }

            return patterns;
        }

        // ------------------------------------------------------------------
        // TSV loading helpers
        // ------------------------------------------------------------------

        private Dictionary<PartOfSpeech, PartOfSpeech[]> LoadPosTransitions(string filePath)
        {
            // Missing file gives an empty table, which makes Load return false.
            var result = new Dictionary<PartOfSpeech, PartOfSpeech[]>();
            if (!File.Exists(filePath)) return result;

            try
            {
                foreach (string line in File.ReadLines(filePath))
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    var parts = line.Split('\t');
                    // The first column is a PartOfSpeech name matched without regard to case; rows
                    // with an unknown source name are skipped.
                    if (parts.Length >= 2 && Enum.TryParse(parts[0].Trim(), true, out PartOfSpeech fromPos))
                    {
                        var toPOSList = new List<PartOfSpeech>();
                        for (int i = 1; i < parts.Length; i++)
                        {
                            // Unknown target names are dropped one by one, so the rest of the row
                            // still counts.
                            if (Enum.TryParse(parts[i].Trim(), true, out PartOfSpeech toPOS))
                                toPOSList.Add(toPOS);
                        }
                        // A row with no valid targets adds nothing, and a repeated source POS is
                        // replaced by its later row.
                        if (toPOSList.Count > 0)
                            result[fromPos] = toPOSList.ToArray();
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _logger?.LogWarning(ex, "PosTransitionNgramProvider: failed reading pos_transitions.tsv");
            }
            return result;
        }

        private Dictionary<string, string> LoadFunctionWords(string filePath)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(filePath)) return result;

            try
            {
                foreach (string line in File.ReadLines(filePath))
                {
                    // Comment and blank-line rules match the other TSV loaders.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    var parts = line.Split('\t');
                    if (parts.Length >= 1)
                    {
                        string trigger = parts[0].Trim();
                        if (!string.IsNullOrEmpty(trigger))
                        {
                            // A missing or blank second column stores null, meaning the verb
                            // should appear in its base form.
                            string posStr = parts.Length >= 2 && !string.IsNullOrWhiteSpace(parts[1])
                                ? parts[1].Trim()
                                : null;
                            // A repeated trigger keeps the inflection from its last line.
                            result[trigger] = posStr;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Triggers read before the failure stay in effect.
                _logger?.LogWarning(ex, "PosTransitionNgramProvider: failed reading function_words.tsv");
            }
            return result;
        }

        private HashSet<string> LoadWordList(string filePath)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(filePath)) return result;

            try
            {
                foreach (string line in File.ReadLines(filePath))
                {
                    // Lines are trimmed first, so an indented "#" line is still a comment.
                    string word = line.Trim();
                    if (!string.IsNullOrEmpty(word) && !word.StartsWith("#"))
                        result.Add(word);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // The message does not name the file, because this loader serves all three word
                // lists.
                _logger?.LogWarning(ex, "PosTransitionNgramProvider: failed reading word list");
            }
            return result;
        }

        /// <summary>
        /// Used to drop multiword lemmas, which would suggest a phrase rather than a single next
        /// word.
        /// </summary>
        private static bool ContainsWhitespace(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsWhiteSpace(s[i]))
                    return true;
            }
            return false;
        }
    }
}
