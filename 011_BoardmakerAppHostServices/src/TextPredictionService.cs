using AppHostServices = Boardmaker.AppHostServices;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey.Native;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// Supplies word predictions, keeping one predictor per language and serialising all engine
    /// access through one lock.
    /// </summary>
    public class TextPredictionService : IPredictionService
    {
        private readonly PredictionManager _predictionManager;
        private readonly Dictionary<string, IWordPredictor> _predictors = new();
        private readonly ILogger<TextPredictionService> _logger;
        private readonly Prediction.ILearningPredictionEngine? _learningEngine;
        /// <summary>
        /// Guards both the learning engine and the per-language predictor cache.
        /// </summary>
        private readonly object _learningLock = new();

        public TextPredictionService(
            ILogger<TextPredictionService> logger,
            Prediction.IPredictionEngineFactory engineFactory)
        {
            _logger = logger;

            _predictionManager = new PredictionManager();

            // The engine may be null when it cannot be constructed; it is then
            // simply not registered.
            var engine = engineFactory.Create();
            if (engine is not null)
                _predictionManager.RegisterEngine(engine);

            // Engines that support user-personalized learning expose an optional
            // surface so this service can save and flush without knowing which
            // engine is in use.
            _learningEngine = engine as Prediction.ILearningPredictionEngine;
        }

        public SimpleValidationDelegate? OnSimpleValidation { get; set; }

        /// <summary>
        /// True only when the created engine supports learning; a null engine also gives false.
        /// </summary>
        public bool EnableUserLearning => _learningEngine is not null;

        /// <summary>
        /// Persists the engine&apos;s in-memory user-personalization state.
        /// No-op for engines without a learning surface.
        /// </summary>
        public void SaveLearningData()
        {
            lock (_learningLock)
            {
                _learningEngine?.SaveLearning();
            }
        }

        /// <summary>
        /// Writes any pending learned data to disk.
        /// No-op for engines without a learning surface.
        /// </summary>
        public void FlushLearningData()
        {
            lock (_learningLock)
            {
                _learningEngine?.FlushLearning();
            }
        }

        public Task<IReadOnlyList<string>> GetPredictionListAsync(string context)
        {
            // Null context is treated as empty so the string scans below need no null checks.
            context = context ?? string.Empty;
            var language = LWDataManager.ActiveLanguage.ISOName;

            lock (_learningLock)
            {
                // Make sure the learning engine has the active language loaded
                // before anything else.
                _learningEngine?.EnsureLanguageLoaded(language);

                // Feed the untouched context to the learning engine.
                _learningEngine?.NotifyContext(context);

                // Skip to where the relevant context begins, then split the
                // last word from the prefix.
                var contextStartPos = GetContextStartPos(context);
                context = contextStartPos == 0 ? context : context.Substring(contextStartPos);

                var startPosOfLastWord = GetStartPosOfLastWord(context);
                // Example: " good app" splits into prefix " good " and last word "app"; a trailing
                // space gives an empty last word.
                var lastword = context[startPosOfLastWord..].ToLower();
                var prefix = startPosOfLastWord == 0 ? string.Empty : context.Substring(0, startPosOfLastWord);

                IWordPredictor? predictor = null;
                // Predictors are created lazily and cached per ISO language name, so a switch of
                // language builds a new one once.
                if (_predictors.ContainsKey(language))
                {
                    predictor = _predictors[language];
                }
                else
                {
                    predictor = _predictionManager.FactoryWordPredictor(language);
                    _predictors[language] = predictor;
                }

                var tcs = new TaskCompletionSource<IReadOnlyList<string>>();
                // Up to 20 predictions; a null list from the predictor is returned as an empty
                // list.
                predictor.GetPredictions(prefix, lastword, 20, (list) =>
                {
                    // TrySetResult ignores a second callback instead of throwing.
                    tcs.TrySetResult(list ?? new List<string>());
                });
                return tcs.Task;
            }
        }

        /// <summary>
        /// Returns the length of the string when it ends in a non-word character, giving an empty
        /// last word.
        /// </summary>
        static int GetStartPosOfLastWord(string context)
        {
            if (string.IsNullOrEmpty(context))
                return 0;
            else
            {
                var i = context.Length - 1;
                while (i >= 0 && LWDataManager.IsWordCharacter(context[i]))
                {
                    i--;
                }
                return i + 1;
            }
        }

        /// <summary>
        /// Returns 0 when the whole string is word characters and whitespace, so the full context
        /// is kept.
        /// </summary>
        static int GetContextStartPos(string context)
        {
            if (string.IsNullOrEmpty(context))
                return 0;
            else
            {
                var i = context.Length - 1;
                while (i >= 0 && (LWDataManager.IsWhiteSpace(context[i]) || LWDataManager.IsWordCharacter(context[i])))
                {
                    i--;
                }
                return i + 1;
            }
        }
    }
}
