namespace Briteza.Prediction.SwiftKey
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The punctuation handler from SwiftKey's SDK.
    /// </summary>
    public interface IPunctuator
    {
        /// <summary>
        /// Gets the punctuator actions associated with the existing text, new addition, and prediction.
        /// </summary>
        /// <param name="existing">The existing text from the current message.</param>
        /// <param name="added">The newly added text.</param>
        /// <param name="prediction">The predicted text.</param>
        /// <returns>A task representing the async operation, returning the punctuator actions.</returns>
        Task<IEnumerable<PunctuatorAction>> GetPunctuatorActions(string existing, string added, string prediction);

        /// <summary>
        /// Loads the rules from a given file path.
        /// </summary>
        /// <param name="fileName">The filename to load.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<bool> AddRulesFromFile(string fileName);
    }
}
