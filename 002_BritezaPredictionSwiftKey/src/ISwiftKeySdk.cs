namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// An initial SDK interface to the set of SwiftKey SDKs.
    /// </summary>
    public interface ISwiftKeySdk : IDisposable
    {
        /// <summary>
        /// Creates the SwiftKey SDK session asynchronously.
        /// </summary>
        /// <param name="license">The license to use to power the session.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<ISession> CreateSession(string license);

        /// <summary>
        /// Creates a model set description asynchronously from a file path.
        /// </summary>
        /// <param name="filePath">The file path to the model archive.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<IModelSetDescription> CreateModelSetDescription(string filePath);

        /// <summary>
        /// Creates a dynamic model set description asynchronously from a file path.
        /// </summary>
        /// <param name="filePath">The file path to the dynamic model archive, which need not exist.</param>
        /// <param name="ngramOrder">The ngram order.</param>
        /// <param name="tags">The tags to use (normal, alternative, or primary).</param>
        /// <param name="modelType">The type of dynamic model to produce.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel);

        /// <summary>
        /// Creates a tag selector that points against all models and all learning modes.
        /// </summary>
        /// <returns>The tag selector to use.</returns>
        Task<ITagSelector> CreateAllModelsTagSelector();

        /// <summary>
        /// Creates a results filter asynchronously.
        /// </summary>
        /// <param name="total">The total number of tokens to be returned from prediction.</param>
        /// <param name="capitalizationHint">The capitalization hint to apply.</param>
        /// <param name="verbatimMode">The verbatim mode to apply for IME scenarios.</param>
        /// <param name="predictionMode">The prediction mode to apply for current word vs retrospective correction.</param>
        /// <param name="correctionMode">The correction mode to apply.</param>
        /// <param name="searchType">The search type to utilize.</param>
        /// <returns>A task representing the async operation.</returns>
        Task<IResultsFilter> CreateResultsFilter(
            int total,
            CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase,
            VerbatimMode verbatimMode = VerbatimMode.Enabled,
            PredictionMode predictionMode = PredictionMode.CurrentWordPredict,
            CorrectionMode correctionMode = CorrectionMode.Default,
            PredictionSearchType searchType = PredictionSearchType.Normal);
    }
}
