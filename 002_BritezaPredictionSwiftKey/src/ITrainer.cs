namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// The trainer session against the SwiftKey SDK, obtained from <see cref="ISession"/>.
    /// </summary>
    public interface ITrainer
    {
        /// <summary>
        /// Adds a new sequence to the trainer.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <returns>A task representing the async operation.</returns>
        Task AddSequence(ISequence sequence);

        /// <summary>
        /// Adds a new sequence to the trainer.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <param name="selector">The tag selector.</param>
        /// <returns>A task representing the async operation.</returns>
        Task AddSequence(ISequence sequence, ITagSelector selector);

        /// <summary>
        /// Writes out to the dynamic model archive.
        /// </summary>
        /// <returns>A task representing the async operation.</returns>
        Task<bool> Write();
    }
}
