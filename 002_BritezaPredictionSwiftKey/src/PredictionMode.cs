namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Whether the results filter should produce results to help predict the current word or the previous word (known as retrospective correction).
    /// </summary>
    public enum PredictionMode
    {
        /// <summary>
        /// Current word prediction (autocomplete, correction).
        /// </summary>
        CurrentWordPredict  = 0x00,

        /// <summary>
        /// Retrospective correction, for previous-word correction.
        /// </summary>
        RetrospectiveCorrect = 0x01,
    }
}
