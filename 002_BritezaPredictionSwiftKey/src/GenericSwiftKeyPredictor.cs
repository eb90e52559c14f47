using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Swift Key language dependent predictor for English and untuned languages.
    /// </summary>
    internal class GenericSwiftKeyPredictor : BaseSwiftKeyPredictor
    {
        public GenericSwiftKeyPredictor(IBritezaPredictionLogger logger) : base(logger) { }

        public override async Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalizationHint)
        {
            //ML Prediction from Language History and separator token and context from history.
            var mlContext = history + separator + context;
            var mlPredictionContext = mlContext;

            //If history string and separator token are null or empty string then use empty string.
            if (string.IsNullOrEmpty(mlContext))
            {
                mlPredictionContext = string.Empty;
            }
            else if (char.IsPunctuation(mlContext[mlContext.Length - 1]))
            {
                //If last character is punctuation then use one less character.
                mlPredictionContext = mlContext.Substring(0, mlContext.Length - 1);
            }
            
            // Asks for two extra so dropped punctuation entries still leave the count wanted, e.g.
            // 5 asks for 7.
            var filter = await Sdk.CreateResultsFilter(numPredictions + PossiblePunctuation, capitalizationHint, VerbatimMode.Disabled, PredictionMode.CurrentWordPredict, CorrectionMode.Default, PredictionSearchType.Normal);

            //Create context and get predictions.
            var contextCurrentWord = await Session.Tokenizer.SplitContextCurrentWord(mlPredictionContext, 10, true);
            
            // May return more than numPredictions if little punctuation was removed.
            var predictions = (
                    await Session.Predictor.GetPredictions(contextCurrentWord, filter))
                .Where(p => !string.IsNullOrEmpty(p.Prediction) && !char.IsPunctuation(p.Prediction[0])).ToList();

            //If IDisposable then dispose of dependant obejcts after making predictions.
            contextCurrentWord?.Dispose();
            // Disposed only on success; an exception above leaves both undisposed.
            filter?.Dispose();

            return predictions;
        }
        
        public override async Task UpdateDynamicModel(string sequenceText)
        {
            //Don't proceed with update if parameter is null or empty.
            if (string.IsNullOrEmpty(sequenceText))
                return;

            //Offload to different thread.
            await Task.Run(async () =>
            {
                //Guard against an attempt to write after the session has been disposed
                if (this.Session?.Tokenizer == null || this.Session.Trainer == null)
                {
                    // Session may have been disposed during the Task.Run handoff.
                    return;
                }

                using (var sequence = await Session.Tokenizer.Split(sequenceText))
                {
                    await Session.Trainer.AddSequence(sequence, TagSelector);
                    // Each update is written straight away; a failure is logged with the text
                    // itself.
                    if (!await Session.Trainer.Write())
                    {
                        // Logger is used without a null check here, unlike elsewhere.
                        Logger.LogAndTrackError($"Failed to write {sequenceText} to trainer.");
                    }
                }
            });
        }
    }
}
