namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// The prediction structure returned by the SwiftKey SDK's <see cref="IPredictor"/>.
    /// </summary>
    public interface IPrediction
    {
        /// <summary>
        /// Gets the size of the prediction.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets the text of the prediction itself.
        /// </summary>
        string Prediction { get; }
    }
}
