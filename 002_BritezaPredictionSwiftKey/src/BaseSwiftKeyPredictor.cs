using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Abstract base class that defines methods for invoking SwiftKey statistical predictor, to hide specifics. 
    /// </summary>
    internal abstract class BaseSwiftKeyPredictor
    {
        //Additional predictions to retrieve more efficiently when calling methods with max ranks.
        //Swift Key Rank, because of require capitalization features, can return punctution as max rank.
        //So we will always take two ranks over to make it more likely to have the requested number of ranks.
        protected const int PossiblePunctuation = 2;

        /// <summary>
        /// Reference to logger service that is passed from service.
        /// </summary>
        protected readonly IBritezaPredictionLogger Logger;

        /// <summary>
        /// Swift Key SDK reference.
        /// </summary>
        protected ISwiftKeySdk Sdk;

        /// <summary>
        /// Swift Key Session.
        /// </summary>
        protected ISession Session;

        /// <summary>
        /// Dynamic Training Tag Selector.
        /// </summary>
        protected ITagSelector TagSelector;

        private bool _disposed;

        protected BaseSwiftKeyPredictor(IBritezaPredictionLogger logger)
        {
            this.Logger = logger;
        }

        /// <summary>
        /// Creates a language dependent predictor (English, Japanese, Chinese, etc.) which can optionally add further static
        /// models on top of the base English static model. 
        /// </summary>
        /// <param name="sdk">SwiftKey SDK</param>
        /// <param name="license">Licence key</param>
        /// <param name="staticModelPath">Path to SwiftKey static model</param>
        /// <param name="dynamicModelPath">Path to SwiftKey dynamic model</param>
        /// <param name="defaultPunctuationFile">'Punctuation.ptn' file</param>
        /// <returns>Task that completes when creation has finished.</returns>
        public async Task CreateAsync(ISwiftKeySdk sdk, string license, string staticModelPath, string dynamicModelPath, string defaultPunctuationFile)
        {
            Sdk = sdk;

            // Every later step uses Session, so it must be created first.
            Session = await Sdk.CreateSession(license);

            // A null path skips punctuation; a failed load is logged but does not stop creation.
            if (defaultPunctuationFile != null)
            {
                bool didSucceed = await LoadDefaultPunctuation(defaultPunctuationFile);
                if (!didSucceed)
                {
                    Logger?.LogAndTrackError($"Failed to load default punctuation from the static model path of {defaultPunctuationFile}.");
                }
            }
            
            await LoadModels(staticModelPath, dynamicModelPath);
            
            // A failed write is logged only; the predictor is still handed back for use.
            if (!(await Session.Trainer.Write()))
            {
                Logger?.LogAndTrackError($"Failed to write to trainer for session with static model path of {staticModelPath}.");
            }
            
            // Created last; UpdateDynamicModel passes it to the trainer.
            TagSelector = await Sdk.CreateAllModelsTagSelector();
        }

        /// <summary>
        /// Gets predictions for a supplied history and context string, capitalising as requested.
        /// </summary>
        /// <param name="history">Contextual sentence to use to derive predictions</param>
        /// <param name="context">Portion of the _history_ considered to be the 'typed' part of the sentence</param>
        /// <param name="separator">String that separates the currently typed word from the rest of 'context' if it is present.  This is largely
        ///                         present to deal with an issue with Japanese prediction where any word delimiters are found to influence
        ///                         prediction quality.</param>
        /// <param name="numPredictions">Maximum number of predictions to return.  Fewer predictions may be returned for a number of reasons.</param>
        /// <param name="capitalization">How to capitalize the returned predictions</param>
        /// <returns>Enumerable of prediction strings</returns>
        public abstract Task<IReadOnlyList<IPrediction>> GetPredictions(string history, string context, string separator, int numPredictions, CapitalizationHint capitalization);
        
        /// <summary>
        /// Updates dynamic model using Static ML Provider's default.
        /// </summary>
        /// <param name="sequenceText">Sequence</param>
        public abstract Task UpdateDynamicModel(string sequenceText);


        /// <summary>
        /// Loads punctuation for Swift Key Predictor Session.
        /// </summary>
        /// <param name="defaultPunctuationFile">default punctuation file (Punctuation.ptn)</param>
        /// <returns>Task that completes when the default punctuation has been loaded.</returns>
        protected virtual async Task<bool> LoadDefaultPunctuation(string defaultPunctuationFile)
        {
            return await Session.Punctuator.AddRulesFromFile(defaultPunctuationFile);
        }

        /// <summary>
        /// Loads SwiftKey model data into the predictor session.
        /// </summary>
        /// <param name="staticModelPath">static model path</param>
        /// <param name="dynamicModelPath">dynamic model path</param>
        /// <returns>Task that completes once the models have been loaded.</returns>
        protected virtual async Task LoadModels(string staticModelPath, string dynamicModelPath)
        {
            // Static model first, then dynamic, into one session; descriptions are freed after
            // Load.
            IModelSetDescription staticModelSet = await Sdk.CreateModelSetDescription(staticModelPath);

            // ReSharper disable once AccessToDisposedClosure
            using (staticModelSet)
            {
                await Session.Load(staticModelSet);
            }

            // The dynamic model uses n-gram order 4 and learns into the per-language dynamic
            // folder.
            IModelSetDescription dynamicModelSet = await Sdk.CreateDynamicModelSetDescription(dynamicModelPath, 4, tags: null, modelType: DynamicModelType.PrimaryDynamicModel);

            // ReSharper disable once AccessToDisposedClosure
            using (dynamicModelSet)
            {
                await Session.Load(dynamicModelSet);
            }
        }

        /// <summary>
        /// Gets actions to perform to insert punctuation into the supplied context.
        /// </summary>
        /// <param name="existing">Sentence subset before the word to be inserted</param>
        /// <param name="added">Text representing the exact input context. This text will be appended to 'existing' in the final implementation</param>
        /// <param name="prediction">Predicted word to be inserted after the 'added' text</param>
        /// <returns>Enumerable of punctuation actions</returns>
        public virtual async Task<IEnumerable<PunctuatorAction>> GetPunctuationActions(string existing, string added, string prediction)
        {
            return await Session.Punctuator.GetPunctuatorActions(existing, added, prediction);
        }

        /// <summary>
        /// Returns whether the supplied sentence context potentially begins a new sentence.
        /// </summary>
        /// <param name="context">Sentence to test</param>
        /// <returns>true if the sentence could start, false otherwise</returns>
        public virtual async Task<bool> IsSentenceInitial(string context)
        {
            // Needs a session with a tokenizer and segmenter; disposal nulls Session.
            var sequence = await Session.Tokenizer.Split(context);

            return await Session.SentenceSegmenter.IsSentenceInitial(sequence);
        }

        #region IDisposable Implementation

        /// <summary>
        /// Disposes instance object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Default implementation of this method to cleanup all resources for disposable instance.
        /// </summary>
        /// <param name="disposing">True if disposing to free resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Non-short-circuit &, but both sides are plain bools so the result matches &&.
            if (!_disposed & disposing)
            {
                TagSelector?.Dispose();
                TagSelector = null;

                Session?.Dispose();
                Session = null;
                
                Sdk = null;
            }

            // Also set when finalizing, so a later Dispose(true) frees nothing.
            _disposed = true;
        }

        ~BaseSwiftKeyPredictor()
        {
            Dispose(false);
        }

        #endregion IDisposable Implementation
    }
}
