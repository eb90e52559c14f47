namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// The tokenizer encapsulation of SwiftKey's SDK, obtained from <see cref="ISession"/>.
    /// </summary>
    public interface ITokenizer
    {
        /// <summary>
        /// Splits a long input string against some specific string match.
        /// </summary>
        /// <param name="value">The string to split into a sequence.</param>
        /// <returns>The split sequence.</returns>
        Task<ISequence> Split(string value);

        /// <summary>
        /// Split a long input into an <see cref="IContextCurrentWord"/>, which is a specification of a current word and its associated context.
        /// </summary>
        /// <param name="value">The long input to split into its corresponding context/current word form.</param>
        /// <param name="contextSize">The number of words to use in the context. If a message only has 'current word', the message is treated as being at the start of a message.</param>
        /// <param name="atStartOfMessage">Flag to indicate whether we are at the start of a message or not.</param>
        /// <returns>
        /// A task repreeting the async operation, past which the the split context-current word pair is returned.
        /// </returns>
        Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage);
    }
}
