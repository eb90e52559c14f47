namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// A session interface against the SwiftKey SDK, allowing for prediction, tokenization, trainingm and more.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>
        /// Gets the trainer for this session.
        /// </summary>
        ITrainer Trainer { get; }

        /// <summary>
        /// Gets the tokenizer for this session.
        /// </summary>
        ITokenizer Tokenizer { get; }

        /// <summary>
        /// Gets the predictor for this session.
        /// </summary>
        IPredictor Predictor { get; }

        /// <summary>
        /// Gets the punctuator for this session.
        /// </summary>
        IPunctuator Punctuator { get; }

        /// <summary>
        /// Gets the sentence segmenter for this session.
        /// </summary>
        ISentenceSegmenter SentenceSegmenter { get; }

        /// <summary>
        /// Loads a model set asynchronously.
        /// </summary>
        /// <param name="description">The model description to use.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<bool> Load(IModelSetDescription description);

        /// <summary>
        /// Enables or disables stochastic tokenization.
        /// </summary>
        /// <param name="enable">Value indicating whether to enable stochastic tokenization.</param>
        /// <returns>A task representing the async operation.</returns>
        Task EnableStochasticTokenization(bool enable);

        /// <summary>
        /// Sets a parameter.
        /// </summary>
        /// <param name="target">The target for the parameter.</param>
        /// <param name="property">The property to update.</param>
        /// <param name="value">The new value to be used.</param>
        /// <returns>A task representing the async operation.</returns>
        Task SetFloatParameter(string target, string property, float value);
    }
}
