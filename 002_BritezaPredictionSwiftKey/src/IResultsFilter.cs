namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// The filter (count, capitalization and modes) that shapes the results of an <see cref="IPredictor"/>.
    /// </summary>
    public interface IResultsFilter : IDisposable
    {
    }
}
