/*
 * Predicts Simplified Chinese words. After the base model load it turns on stochastic
 * tokenization. For each request it tokenizes the history, queries the session's predictor with a
 * Pinyin search, and drops results that are empty or start with punctuation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Swift Key language dependent predictor for Simplified Chinese.
    /// </summary>
    internal class ChineseSwiftKeyPredictor : GenericSwiftKeyPredictor
    {
        public ChineseSwiftKeyPredictor(IBritezaPredictionLogger logger) : base(logger) { }

        protected override async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            await base.LoadModels(staticModelPath, dynamicModelPath);
            // Runs after the base method has loaded both the static and dynamic model sets, inside
            // CreateAsync and before the trainer write.
            await Session.EnableStochasticTokenization(true);
        }

        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalizationHint)
        {
            // Asks for two extra results so there is room for the punctuation entries removed
            // below: with numPredictions 5, the filter total is 7.
            var filter = await Sdk.CreateResultsFilter(numPredictions + 2, capitalizationHint, VerbatimMode.Disabled, PredictionMode.CurrentWordPredict, CorrectionMode.Default, PredictionSearchType.Pinyin);
            
            var sequence = await Session.Tokenizer.Split(history);

            var predictions = (
                    await Session.Predictor.GetPredictions(sequence, context, filter, capitalizationHint))
                .Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0])).ToList();

            //If IDisposable then dispose of dependant obejcts after making predictions.
            sequence?.Dispose();
            filter?.Dispose();

            return predictions;
        }
    }
}
