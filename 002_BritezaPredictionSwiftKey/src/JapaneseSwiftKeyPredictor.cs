namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Briteza.Prediction.SwiftKey.Interop;

    /// <summary>
    /// A predictor implementation against the SwiftKey for Japanese. This is partially asynchronous, loading data
    /// asynchronously, then switching to synchronous after loading is complete.
    /// </summary>
    internal class JapaneseSwiftKeyPredictor : GenericSwiftKeyPredictor
    {
        /// <summary>
        /// Instantiate JapaneseSwiftKeyPredictor.
        /// </summary>
        /// <param name="logger">The logger that's used everywhere.</param>
        public JapaneseSwiftKeyPredictor(IBritezaPredictionLogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Loads the static and dynamic models.
        /// </summary>
        /// <param name="staticModelPath">The path to static model.</param>
        /// <param name="dynamicModelPath">The path to dynamic model.</param>
        /// <returns>A task repreenting the async operation.</returns>
        protected override async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            try
            {
                // The base load has to finish first, because the session settings and the
                // character map below act on the models it loads.
                await base.LoadModels(staticModelPath, dynamicModelPath);
                // Stochastic tokenization is turned on before the romaji map is added and before
                // the continuous-input parameters are set.
                await this.Session.EnableStochasticTokenization(true);

                string fullPath = Path.Combine(staticModelPath, "romaji1.5.json");
                // A missing romaji map is logged and the load carries on. Predictions still come
                // back, just without romaji mapping.
                if (File.Exists(fullPath))
                {
                    await this.Session.Predictor.InputMapper.AddCharacterMap(fullPath);
                }
                else
                {
                    this.Logger?.LogAndTrackError($"Could not find Romaji character map file '{fullPath}'. Continuing without Romaji character map.");
                }

                // These settings were worked out during additional testing to produce results that will behave somewhat as expected with
                // multi-tap in the the absense of non-ambiguous input.  In particular, these settings give the desired results when only
                // one key is pressed. In generel, the relatively small confidence factor should give lower confidence thresholds, while the
                // other parameters (distance, feature threshold etc.) work to make closely spelled romaji words more distinctive (romaji spelling is
                // secondary to keypress information).
                await this.Session.SetFloatParameter("continuous-input", "confidence-factor", 0.55f);
                // The three decay values are kept equal at 0.4. Changing one on its own shifts how
                // spelling weighs against keypress information.
                await this.Session.SetFloatParameter("continuous-input", "distance-decay", 0.4f);
                await this.Session.SetFloatParameter("continuous-input", "end-decay", 0.4f);
                await this.Session.SetFloatParameter("continuous-input", "feature-hysteresis", 0.33f);
                await this.Session.SetFloatParameter("continuous-input", "feature-threshold", 1.5f);
                await this.Session.SetFloatParameter("continuous-input", "length-decay", 0.4f);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers still see the load fail.
                this.Logger?.LogAndTrackError(ex, $"Error performing {nameof(this.LoadModels)} against {nameof(JapaneseSwiftKeyPredictor)}.");
                throw;
            }
        }

        /// <summary>
        /// Get predictions for the given text with the given context asynchronously.
        /// </summary>
        /// <param name="history">The existing text.</param>
        /// <param name="context">The context.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="numPredictions">The number of predictions to request.</param>
        /// <param name="capitalizationHint">The capitalization hint for predictions.</param>
        /// <returns>A collection of predictions.</returns>
        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalizationHint)
        {
            // Two extra results are requested to make up for predictions dropped by the
            // punctuation filter. Because of this, the returned list can be shorter than
            // numPredictions plus two, but never longer.
            using (IResultsFilter filter = await this.Sdk
                .CreateResultsFilter(numPredictions + 2, capitalizationHint, VerbatimMode.Disabled, PredictionMode.CurrentWordPredict, CorrectionMode.Default, PredictionSearchType.Japanese))
            using (ISequence sequence = await this.Session.Tokenizer.Split(history))
            {
                // Both the filter and the sequence are disposed when this block ends, so the
                // predictions must not depend on them afterwards.
                var predictions = await this.Session.Predictor.GetPredictions(sequence, context, filter, capitalizationHint);

                // Remove punctuation-only or default, and then remove punctuation-starting predictions.
                return predictions.Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0])).ToList();
            }
        }
    }
}
