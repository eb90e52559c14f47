/*
 * Stands in for a real word predictor by answering every request at once with an empty or false
 * result. The engine shares one static instance for unsupported languages and for when no SDK is
 * set. Its Dispose does nothing, so disposing it leaves it usable by others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction;

namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Stub of a SwiftKey word predictor used as temporary replacement to a
    /// non-loaded predictor.  Any request will return empty results.
    /// </summary>
    public class StubSwiftKeyWordPredictor : ISwiftKeyWordPredictor
    {
        /// <summary>
        /// Zero, since no predictions can be returned.
        /// </summary>
        public int MaxPredictionsRetrievableWithNoContext => 0;

        /// <inheritdoc />
        public string EngineUid => SwiftKeyPredictionEngine.Uid;

        /// <inheritdoc />
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            // A null callback is skipped. Otherwise the callback runs synchronously on the
            // caller's thread before GetPredictions returns, unlike the asynchronous callbacks of
            // BaseSwiftKeyWordPredictor.
            if (predictionsAction != null)
            {
                predictionsAction(Enumerable.Empty<string>().ToList());
            }
        }

        /// <inheritdoc />
        public void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint)
        {
            if (predictionsAction != null)
            {
                predictionsAction(Enumerable.Empty<string>().ToList());
            }
        }

        /// <inheritdoc />
        public void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction)
        {
            if (predictionsAction != null)
            {
                predictionsAction(Enumerable.Empty<string>().ToList());
            }
        }

        /// <inheritdoc />
        public void GetPunctuatorActions(string existing, string added, string predicted, Action<IEnumerable<PunctuatorAction>> callback)
        {
            if (callback != null)
            {
                // Each call gets its own new empty list.
                callback(Enumerable.Empty<PunctuatorAction>().ToList());
            }
        }

        /// <inheritdoc />
        public void IsSentenceInitial(string context, Action<bool> callback)
        {
            if (callback != null)
            {
                // Reports that the context never starts a sentence.
                callback(false);
            }
        }

        /// <inheritdoc/>
        public Task UpdateDynamicModel(string sequenceText)
        {
            // Already completed, so awaiting it returns immediately.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
