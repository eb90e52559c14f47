namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// A sentence segmentation handler from SwiftKey's SDK.
    /// </summary>
    public interface ISentenceSegmenter
    {
        /// <summary>
        /// Gets a value indicating whether the given sequence is at the start of a sentence.
        /// </summary>
        /// <param name="context">The sequence to be evaluated.</param>
        /// <returns>True if the sequence is at the start of a sentence.</returns>
        Task<bool> IsSentenceInitial(ISequence context);
    }
}
