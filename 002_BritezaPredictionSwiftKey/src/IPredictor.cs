namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// A predictor compatible with the SwiftKey SDK.
    /// </summary>
    public interface IPredictor
    {
        /// <summary>
        /// Gets the input mapper, which is used for loading additional character maps.
        /// </summary>
        IInputMapper InputMapper { get; }

        /// <summary>
        /// Gets the predictions asynchronously based on a current-word context.
        /// </summary>
        /// <param name="context">The context object, which defines the set of tokens corresponding to the preceding context as well as the current word input by the user.</param>
        /// <param name="filter">The filter object specifying how the results are to be returned.</param>
        /// <returns>The set of <see cref="IPrediction"/> objects.</returns>
        Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter);

        /// <summary>
        /// Gets the predictions asynchronously based on a history of user activity.
        /// </summary>
        /// <param name="history">The preceding tokens in a completed message.</param>
        /// <param name="context">The context object, which defines the set of tokens corresponding to the preceding context as well as the current word input by the user.</param>
        /// <param name="filter">The filter object specifying how the results are to be returned.</param>
        /// <param name="capitalizationHint">The capitalization hint to use.</param>
        /// <returns>The set of <see cref="IPrediction"/> objects.</returns>
        Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint);
    }
}
