using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace PelteMex.Prediction;

/// <summary>
/// Brevity word predictor. Returns completions for the current word prefix from the
/// vocabulary providers and next-word predictions from the ngram providers.
/// </summary>
public class BrevityWordPredictor : IWordPredictor, System.IDisposable
{
    private readonly IReadOnlyList<INgramProvider> _ngramProviders;
    private readonly IReadOnlyList<IVocabularyProvider> _vocabularyProviders;
    private readonly IScoringProfile _scoringProfile;
    private readonly string _locale;
    /// <summary>
    /// Context-pattern scorer found among the ngram providers. Null when no provider
    /// offers one.
    /// </summary>
    private readonly IContextPatternScorer _contextPatternScorer;

    private readonly List<string> _recentWords = new List<string>();

    private string _previousSentenceContext = string.Empty;

    public BrevityWordPredictor(
        IReadOnlyList<INgramProvider> ngramProviders,
        IReadOnlyList<IVocabularyProvider> vocabularyProviders,
        IScoringProfile scoringProfile,
        string locale)
    {
        _ngramProviders = ngramProviders;
        _vocabularyProviders = vocabularyProviders;
        _scoringProfile = scoringProfile;
        _locale = locale;

        // Find the context-pattern scorer among providers. Providers are loaded by
        // EnsureLanguageLoaded before FactoryWordPredictor creates this predictor.
        foreach (var provider in ngramProviders)
        {
            if (provider is IContextPatternScorer cps)
            {
                _contextPatternScorer = cps;
                break;
            }
        }
    }

    public string EngineUid => BrevityPredictionEngine.EngineUidValue;

    public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, System.Action<IReadOnlyList<string>> predictionsAction)
    {
        var context = PredictionContext.Parse(sentenceContext, wordContext, _locale);
        List<string> results;
        if (context.IsNextWord)
            results = GetNextWordPredictions(context, numPredictions);
        else
            results = GetPrefixPredictions(context, numPredictions);

        predictionsAction?.Invoke(results);
    }

    /// <summary>
    /// Records usage of each word and the word sequence, then saves all providers.
    /// </summary>
    public Task UpdateDynamicModel(string sequenceText)
    {
        if (string.IsNullOrWhiteSpace(sequenceText))
            return Task.CompletedTask;

        // Only spaces and tabs separate words here, so punctuation stays attached to words.
        var words = sequenceText.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return Task.CompletedTask;

        foreach (var word in words)
        {
            foreach (var vp in _vocabularyProviders)
                vp.RecordUsage(word);
        }

        foreach (var np in _ngramProviders)
            np.RecordSequence(words);

        // Every provider saves on every call, not just the learning ones.
        foreach (var np in _ngramProviders)
            np.Save();
        foreach (var vp in _vocabularyProviders)
            vp.Save();

        return Task.CompletedTask;
    }

    private List<string> GetNextWordPredictions(PredictionContext context, int count)
    {
        var results = new List<string>();
        var seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        foreach (var np in _ngramProviders)
        {
            // Providers are queried in list order and earlier providers win, so the order of the
            // list sets priority. Matching is case-insensitive, so the first casing seen is kept.
            var predictions = np.GetNextWords(context.PreviousWords, count);
            if (predictions != null && predictions.Count > 0)
            {
                foreach (var p in predictions)
                {
                    if (!seen.Contains(p.Word))
                    {
                        seen.Add(p.Word);
                        results.Add(p.Word);
                        if (results.Count >= count) return results;
                    }
                }
            }
        }

        // Fill from vocabulary top candidates
        if (results.Count < count)
        {
            var remaining = count - results.Count;
            foreach (var vp in _vocabularyProviders)
            {
                // Each provider is asked for the remaining count plus results.Count, because some
                // of its top words may already be in the results. For example, with count 5 and 2
                // found, it asks for 5 so that 3 new ones can survive deduplication.
                var topCandidates = vp.GetTopCandidates(remaining + results.Count);
                foreach (var c in topCandidates)
                {
                    if (!seen.Contains(c.Word))
                    {
                        seen.Add(c.Word);
                        results.Add(c.Word);
                        if (results.Count >= count) break;
                    }
                }
                if (results.Count >= count) break;
            }
        }

        return results;
    }

    private List<string> GetPrefixPredictions(PredictionContext context, int count)
    {
        var results = new List<string>();
        var seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        // Query all vocabulary providers for prefix matches
        var allCandidates = new List<ScoredWord>();
        foreach (var vp in _vocabularyProviders)
        {
            // Twice the requested count is fetched per provider, so there is slack after
            // deduplication and reranking.
            var candidates = vp.GetCandidatesByPrefix(context.WordPrefix, count * 2);
            foreach (var c in candidates)
            {
                allCandidates.Add(c);
            }
        }

        // Context rerank: boost candidates predicted by the ngram providers for the previous
        // words, then apply the context-pattern scorer's per-candidate delta if available.
        if (context.PreviousWords.Count > 0)
        {
            var ngramWordSet = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var np in _ngramProviders)
            {
                // Three times the count is fetched, so the set of context words is wide enough to
                // intersect with the prefix matches.
                var ngramPredictions = np.GetNextWords(context.PreviousWords, count * 3);
                if (ngramPredictions != null)
                    foreach (var p in ngramPredictions)
                        ngramWordSet.Add(p.Word);
            }

            if (ngramWordSet.Count > 0)
            {
                // Inject ngram words missing from vocabulary
                var existingWords = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var c in allCandidates) existingWords.Add(c.Word);
                foreach (var ngramWord in ngramWordSet)
                {
                    // Words that only the ngram providers know enter with a base score of 10, then
                    // receive the +10 boost below, for 20 in total.
                    if (ngramWord.StartsWith(context.WordPrefix, System.StringComparison.OrdinalIgnoreCase)
                        && !existingWords.Contains(ngramWord))
                    {
                        allCandidates.Add(new ScoredWord(ngramWord, 10.0, "context-prefix"));
                    }
                }

                // Boost candidates that the ngram providers predict in this context.
                for (int i = 0; i < allCandidates.Count; i++)
                {
                    var c = allCandidates[i];
                    // A fixed +10 boost is applied whatever the ngram rank, so every
                    // context-predicted word outranks vocabulary-only words with a score gap
                    // smaller than 10.
                    if (ngramWordSet.Contains(c.Word))
                        allCandidates[i] = new ScoredWord(c.Word, c.Score + 10.0, c.Source);
                }
            }

            // Per-candidate context-pattern rerank. Runs independently of whether
            // ngramWordSet was populated, so candidates without ngram observations
            // for this context still receive the scorer's signed delta.
            if (_contextPatternScorer != null)
            {
                for (int i = 0; i < allCandidates.Count; i++)
                {
                    var c = allCandidates[i];
                    double contextDelta = _contextPatternScorer.GetContextPatternScore(context.PreviousWords, c.Word);
                    if (contextDelta != 0.0)
                        allCandidates[i] = new ScoredWord(c.Word, c.Score + contextDelta, c.Source);
                }
            }
        }

        // Sort by score descending, across providers and after any context rerank
        allCandidates.Sort((a, b) => b.Score.CompareTo(a.Score));

        // Return with deduplication across providers
        foreach (var c in allCandidates)
        {
            // When a word appears more than once after the sort, only its highest-scoring
            // occurrence counts.
            if (!seen.Contains(c.Word))
            {
                seen.Add(c.Word);
                results.Add(c.Word);
                if (results.Count >= count) break;
            }
        }

        return results;
    }

    public void Dispose()
    {
        // Disposing the predictor saves every provider, so the learned data persists even without
        // an explicit flush.
        foreach (var np in _ngramProviders)
            np.Save();
        foreach (var vp in _vocabularyProviders)
            vp.Save();
    }
}
