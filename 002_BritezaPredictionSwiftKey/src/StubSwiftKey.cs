/*
 * Implements the SDK interface with private do-nothing objects, so the prediction code can run
 * without the real SDK. CreateSession hands out a StubSession whose Trainer, Tokenizer and
 * Predictor stay null until Load is called; Punctuator and SentenceSegmenter are never assigned.
 * Model descriptions, filters, tag selectors, sequences and contexts carry no data, and disposing
 * them does nothing. The predictor answers every request with the single word "StubPrediction",
 * and the trainer reports every write as failed.
 */
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Stub of a SwiftKey synchronous interface, for use when one is not needed,
    /// such as for facilitating testing. Any request will return empty results.
    /// </summary>
    public class StubSwiftKey : ISwiftKeySdk
    {
        /// <inheritdoc />
        public Task<ISession> CreateSession(string license)
        {
            // Ignores the license and returns a new session on each call, so sessions share no
            // state.
            return Task.FromResult<ISession>(new StubSession());
        }

        /// <inheritdoc />
        public Task<IModelSetDescription> CreateModelSetDescription(string filePath)
        {
            // The path is not read. The description's Dispose does nothing, so the using blocks in
            // LoadModels release nothing.
            return Task.FromResult<IModelSetDescription>(new StubModelSetDescription());
        }

        /// <inheritdoc />
        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel)
        {
            // The n-gram order, tags and model type are ignored; the result is the same empty type
            // as a static description.
            return Task.FromResult<IModelSetDescription>(new StubModelSetDescription());
        }

        /// <inheritdoc />
        public Task<ITagSelector> CreateAllModelsTagSelector()
        {
            // This selector is later passed to AddSequence, which ignores it.
            return Task.FromResult<ITagSelector>(new StubTagSelector());
        }

        /// <inheritdoc />
        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode = VerbatimMode.Enabled, PredictionMode predictionMode = PredictionMode.CurrentWordPredict, CorrectionMode correctionMode = CorrectionMode.Default, PredictionSearchType searchType = PredictionSearchType.Normal)
        {
            // Every setting is ignored, so the extra slots the predictors request for punctuation
            // have no effect on how many results come back.
            return Task.FromResult<IResultsFilter>(new StubResultsFilter());
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        #region Private StubClasses

        /// <summary>
        /// Stub of a SwiftKey Session.
        /// </summary>
        private class StubSession : ISession
        {
            /// <inheritdoc />
            public ITrainer Trainer { get; private set; }

            /// <inheritdoc />
            public ITokenizer Tokenizer { get; private set; }

            /// <inheritdoc />
            public IPredictor Predictor { get; private set; }

            /// <inheritdoc />
            public IPunctuator Punctuator { get; }

            /// <inheritdoc />
            public ISentenceSegmenter SentenceSegmenter { get; }

            /// <inheritdoc />
            public Task<bool> Load(IModelSetDescription description)
            {
                // Each Load replaces all three parts with new instances. LoadModels calls Load
                // once for the static set and once for the dynamic set, so the objects from the
                // second call are the ones used.
                Trainer = new StubTrainer();
                Tokenizer = new StubTokenizer();
                Predictor = new StubPredictor();
                // Load never reports failure.
                return Task.FromResult(true);
            }

            /// <inheritdoc />
            public Task EnableStochasticTokenization(bool enable)
            {
                // The false result is returned as a plain Task, so awaiting callers see only
                // completion.
                return Task.FromResult(false);
            }

            /// <inheritdoc />
            public Task SetFloatParameter(string target, string property, float value)
            {
                // The value is not stored anywhere.
                return Task.CompletedTask;
            }

            /// <inheritdoc />
            public void Dispose()
            {
            }

            #region Private StubClasses

            /// <summary>
            /// Stub of a SwiftKey Trainer.
            /// </summary>
            private class StubTrainer : ITrainer
            {
                /// <inheritdoc />
                public Task AddSequence(ISequence sequence)
                {
                    // Nothing is recorded; the returned bool is hidden behind the plain Task type.
                    return Task.FromResult(false);
                }

                /// <inheritdoc />
                public Task AddSequence(ISequence sequence, ITagSelector selector)
                {
                    // Same as the overload above; the tag selector is not used.
                    return Task.FromResult(false);
                }

                /// <inheritdoc />
                public Task<bool> Write()
                {
                    // Always false, so BaseSwiftKeyPredictor.CreateAsync and each
                    // GenericSwiftKeyPredictor.UpdateDynamicModel call log a write failure.
                    return Task.FromResult(false);
                }
            }

            /// <summary>
            /// Stub of a SwiftKey Tokenizer.
            /// </summary>
            private class StubTokenizer : ITokenizer
            {
                /// <inheritdoc />
                public Task<ISequence> Split(string value)
                {
                    // Returns a new empty sequence whatever the text; its Dispose does nothing.
                    return Task.FromResult<ISequence>(new StubSequence());
                }

                /// <inheritdoc />
                public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage)
                {
                    // The text, the context size and the start-of-message flag are ignored.
                    return Task.FromResult<IContextCurrentWord>(new StubContextCurrentWord());
                }

                #region Private StubClasses

                /// <summary>
                /// Stub of a SwiftKey Sequence.
                /// </summary>
                private class StubSequence : ISequence
                {
                    /// <inheritdoc />
                    public void Dispose()
                    {
                    }
                }

                /// <summary>
                /// Stub of a SwiftKey ContextCurrentWord.
                /// </summary>
                private class StubContextCurrentWord : IContextCurrentWord
                {
                    /// <inheritdoc />
                    public void Dispose()
                    {
                    }
                }

                #endregion Private StubClasses
            }

            /// <summary>
            /// Stub of a SwiftKey Predictor.
            /// </summary>
            private class StubPredictor : IPredictor
            {
                /// <inheritdoc />
                public IInputMapper InputMapper => new StubInputMapper();

                /// <inheritdoc />
                public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter)
                {
                    // One fixed, non-empty word that does not start with punctuation, so it
                    // survives the filtering in GenericSwiftKeyPredictor and callers receive
                    // exactly one prediction.
                    return Task.FromResult(new IPrediction[] { new StubPrediction() });
                }

                /// <inheritdoc />
                public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint)
                {
                    // The Chinese overload returns the same single word; the history, context and
                    // capitalization are ignored.
                    return Task.FromResult(new IPrediction[] { new StubPrediction() });
                }

                #region Private StubClasses

                /// <summary>
                /// Stub of a SwiftKey Prediction.
                /// </summary>
                private class StubPrediction : IPrediction
                {
                    /// <inheritdoc />
                    public int Size => 1;
                    /// <inheritdoc />
                    public string Prediction => "StubPrediction";
                }

                /// <summary>
                /// Stub of a SwiftKey IInputMapper.
                /// </summary>
                private class StubInputMapper : IInputMapper
                {
                    /// <inheritdoc />
                    public Task<bool> AddCharacterMap(string filePath)
                    {
                        // Reports that no character map was added; the file is not opened.
                        return Task.FromResult(false);
                    }
                }

                #endregion Private StubClasses
            }

            #endregion Private StubClasses
        }

        /// <summary>
        /// Stub of a SwiftKey IModelSetDescription.
        /// </summary>
        private class StubModelSetDescription : IModelSetDescription
        {
            /// <inheritdoc />
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Stub of a SwiftKey ITagSelector.
        /// </summary>
        private class StubTagSelector : ITagSelector
        {
            /// <inheritdoc />
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Stub of a SwiftKey IResultsFilter.
        /// </summary>
        private class StubResultsFilter : IResultsFilter
        {
            /// <inheritdoc />
            public void Dispose()
            {
            }
        }

        #endregion Private StubClasses
        }
}
