using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Briteza.Prediction;

namespace PelteMex.Prediction;

/// <summary>
/// Brevity prediction engine. Creates word predictors for a language and learns from the
/// text in the message field, saving the learned data periodically.
/// </summary>
public class BrevityPredictionEngine
    : Boardmaker.AppHostServices.Prediction.ILearningPredictionEngine
{
    public const string EngineUidValue = "a1b2c3d4-5e6f-7a8b-9c0d-e1f2a3b4c5d6";

    private readonly IReadOnlyList<INgramProvider> _ngramProviders;
    private readonly IReadOnlyList<IVocabularyProvider> _vocabularyProviders;
    private readonly IScoringProfile _scoringProfile;
    private readonly string _dataFolderPath;
    private readonly ILogger _logger;
    private readonly UserNgramProvider _userNgramProvider;
    private readonly BrevityVocabularyProvider _vocabularyProvider;

    private const int SaveInterval = 5;
    private int _unsavedCount;

    /// <summary>
    /// The last completed word, not yet committed. Committed when more text follows, on
    /// word-level deletion and on flush.
    /// </summary>
    private string _pendingWord;

    private readonly List<string> _recentWords = new List<string>();
    private string _previousContext = "";

    public BrevityPredictionEngine(
        IReadOnlyList<INgramProvider> ngramProviders,
        IReadOnlyList<IVocabularyProvider> vocabularyProviders,
        IScoringProfile scoringProfile,
        string dataFolderPath,
        ILogger logger = null)
    {
        _ngramProviders = ngramProviders ?? throw new System.ArgumentNullException(nameof(ngramProviders));
        _vocabularyProviders = vocabularyProviders ?? throw new System.ArgumentNullException(nameof(vocabularyProviders));
        _scoringProfile = scoringProfile ?? throw new System.ArgumentNullException(nameof(scoringProfile));
        _dataFolderPath = dataFolderPath ?? string.Empty;
        _logger = logger;

        // Only the first UserNgramProvider and first BrevityVocabularyProvider receive learning.
        // If none is present, learning and saving silently do nothing.
        foreach (var np in ngramProviders)
        {
            if (np is UserNgramProvider unp) { _userNgramProvider = unp; break; }
        }
        foreach (var vp in vocabularyProviders)
        {
            if (vp is BrevityVocabularyProvider bvp) { _vocabularyProvider = bvp; break; }
        }
    }

    public PredictionEngineInfo Info => new PredictionEngineInfo
    {
        Manufacturer = "Tobii Peltemex",
        Version = "1.0.0",
        Uid = EngineUidValue,
        SupportsDynamicModels = true
    };

    public bool HasLanguage(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode)) return false;
        foreach (var vp in _vocabularyProviders)
        {
            if (vp.HasLocale(languageCode)) return true;
        }
        return false;
    }

    public IWordPredictor FactoryWordPredictor(string languageCode)
    {
        EnsureLanguageLoaded(languageCode);
        return new BrevityWordPredictor(
            _ngramProviders,
            _vocabularyProviders,
            _scoringProfile,
            languageCode);
    }

    public void EnsureLanguageLoaded(string languageCode)
    {
        // A null or empty code loads nothing, but FactoryWordPredictor still builds a predictor
        // with that code.
        if (string.IsNullOrEmpty(languageCode)) return;

        foreach (var np in _ngramProviders)
            np.Load(languageCode);
        foreach (var vp in _vocabularyProviders)
            vp.Load(languageCode);
    }

    /// <summary>
    /// Called when the text in the message field changes. Uses text differential to detect
    /// what changed and maintain the pending word state.
    /// </summary>
    public void NotifyContext(string context)
    {
        // No growth — either unchanged length or a deletion
        if (string.IsNullOrEmpty(context) || context.Length <= _previousContext.Length)
        {
            // Deletion — either word-level (several characters or everything) or character-level (backspace)
            if (string.IsNullOrEmpty(context) || context.Length < _previousContext.Length)
            {
                // A drop of exactly one character counts as a backspace; two or more characters,
                // or clearing the field, counts as a word-level deletion. For example, going from
                // 10 to 9 characters is a backspace, and from 10 to 8 is word-level.
                bool isWordLevelDeletion = string.IsNullOrEmpty(context) || context.Length < _previousContext.Length - 1;

                // Word-level deletion: commit pending word — user typed genuine text
                if (isWordLevelDeletion && _pendingWord != null)
                    CommitWord(_pendingWord);

                // Word-level deletion without a pending word: commit the in-progress partial
                // word from _previousContext. Single-char deletions are not committed to
                // avoid polluting learning with noise.
                if (isWordLevelDeletion && _pendingWord == null
                    && !string.IsNullOrEmpty(_previousContext)
                    && !_previousContext.EndsWith(" "))
                {
                    // This takes the word after the last space. With "hello wor", prevPartial is
                    // "wor"; with no space at all, the whole text is the word.
                    var prevTrimmed = _previousContext.TrimEnd();
                    int prevLastSpace = prevTrimmed.LastIndexOf(' ');
                    string prevPartial = prevLastSpace < 0
                        ? prevTrimmed
                        : prevTrimmed.Substring(prevLastSpace + 1);
                    if (prevPartial.Length >= 1)
                        CommitWord(prevPartial);
                }

                // A pending word is dropped on a backspace without being committed, because the
                // user may be editing it.
                _pendingWord = null;

                // The recent-word history is cleared only on a word-level deletion, so the next
                // commit does not link to deleted words.
                if (isWordLevelDeletion)
                    _recentWords.Clear();
            }

            // context can only be null or empty on this path, and it is stored as "" so later
            // Length and EndsWith calls never see null.
            _previousContext = context ?? "";
            return;
        }

        // Addition — new text appeared

        // If we had a pending word and the context grew, the word is followed by more text
        // and gets committed.
        if (_pendingWord != null)
        {
            // This commit has to come before the pending word is recomputed below, or a word
            // completed by this same change would overwrite it unlearned.
            CommitWord(_pendingWord);
            _pendingWord = null;
        }

        // If context ends with a space, the word just completed — it becomes the pending word
        if (context[context.Length - 1] == ' ')
        {
            var trimmed = context.TrimEnd();
            int lastSpace = trimmed.LastIndexOf(' ');
            string lastCompleteWord = lastSpace < 0 ? trimmed : trimmed.Substring(lastSpace + 1);
            // A run of trailing spaces still yields the last word, because TrimEnd runs first.
            // Context made only of spaces trims to "" and leaves nothing pending.
            _pendingWord = lastCompleteWord.Length >= 1 ? lastCompleteWord : null;
        }

        _previousContext = context;
    }

    /// <summary>
    /// Flush learning when switching tabs or closing. Commits pending word and saves.
    /// </summary>
    public void FlushLearning()
    {
        // Commit the pending word
        if (_pendingWord != null)
        {
            _logger?.LogDebug("BPE.FlushLearning: committing pending '{Word}'", _pendingWord);
            CommitWord(_pendingWord);
            _pendingWord = null;
        }

        // Text that does not end in a space still holds an unfinished word. It is learned on flush
        // as well, so closing mid-word keeps it.
        if (!string.IsNullOrEmpty(_previousContext) && !_previousContext.EndsWith(" "))
        {
            // Learn from _previousContext if it has a partial word.
            var prevTrimmed = _previousContext.TrimEnd();
            int prevLastSpace = prevTrimmed.LastIndexOf(' ');
            string prevPartial = prevLastSpace < 0 ? prevTrimmed : prevTrimmed.Substring(prevLastSpace + 1);
            if (prevPartial.Length >= 1)
            {
                _logger?.LogDebug("BPE.FlushLearning: committing in-progress '{Word}'", prevPartial);
                CommitWord(prevPartial);
            }
        }

        // Save if anything is unsaved
        if (_unsavedCount > 0)
        {
            _logger?.LogDebug("BPE.FlushLearning: saving ({Count} unsaved)", _unsavedCount);
            SaveLearning();
            // The counter is reset only after saving, so a save that throws leaves the count in
            // place for the next attempt.
            _unsavedCount = 0;
        }
    }

    public void SaveLearning()
    {
        _logger?.LogDebug("BPE.SaveLearning: persisting to disk");
        _userNgramProvider?.Save();
        _vocabularyProvider?.Save();
    }

    private void CommitWord(string word)
    {
        // A null result from Normalize means the word is not learned, and it then adds nothing to
        // the history or the save count.
        string normalized = WordNormalizer.Normalize(word);
        if (normalized == null) return;

        // The word is recorded against the history before it is appended, so it is never its own
        // context.
        _userNgramProvider?.RecordWordInContext(_recentWords, normalized);
        _vocabularyProvider?.RecordUsage(normalized);

        _recentWords.Add(normalized);
        // The history holds at most the last three committed words.
        if (_recentWords.Count > 3)
            _recentWords.RemoveAt(0);

        _unsavedCount++;
        // The data is saved after every fifth commit. Flush saves any remainder smaller than five.
        if (_unsavedCount >= SaveInterval)
        {
            _logger?.LogDebug("BPE.CommitWord: auto-save triggered (unsaved={Count} >= {Interval})", _unsavedCount, SaveInterval);
            SaveLearning();
            _unsavedCount = 0;
        }
    }
}
