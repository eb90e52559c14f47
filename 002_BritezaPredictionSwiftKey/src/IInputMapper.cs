namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// An input mapper, allowing for translation of input.
    /// </summary>
    public interface IInputMapper
    {
        /// <summary>
        /// Adds a character map asynchronously.
        /// </summary>
        /// <param name="filePath">The path to the character map.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<bool> AddCharacterMap(string filePath);
    }
}
