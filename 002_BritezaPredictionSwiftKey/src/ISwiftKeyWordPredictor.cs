namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A word predictor that is compatible with the SwiftKey SDK.
    /// </summary>
    public interface ISwiftKeyWordPredictor : IWordPredictor, IDisposable
    {
        /// <summary>
        /// Gets the maximum number of predictions that can be retrieved with no context.
        /// </summary>
        int MaxPredictionsRetrievableWithNoContext { get; }

        /// <summary>
        /// Gets the predictions for a message with its associated history and context.
        /// </summary>
        /// <param name="history">The history of messagse, with the most recent words at the end of the string.</param>
        /// <param name="context">The context, which is the messages preceding the given history.</param>
        /// <param name="separator">The separator used for history.</param>
        /// <param name="numPredictions">The number of predictions to request.</param>
        /// <param name="predictionsAction">The prediction callback.</param>
        /// <param name="capitalizationHint">The capitalization hint to use.</param>
        void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase);

        /// <summary>
        /// Gets the punctuator actions asynchronously.
        /// </summary>
        /// <param name="existing">The existing tokens.</param>
        /// <param name="added">The newly added tokens.</param>
        /// <param name="predicted">The resulting predicted tokens.</param>
        /// <param name="callback">The callback.</param>
        void GetPunctuatorActions(string existing, string added, string predicted, Action<IEnumerable<PunctuatorAction>> callback);

        /// <summary>
        /// Gets a value indicating whether the given context is at the initial sentence position.
        /// </summary>
        /// <param name="context">The context to evaluate.</param>
        /// <param name="callback">The callback.</param>
        void IsSentenceInitial(string context, Action<bool> callback);
    }
}
