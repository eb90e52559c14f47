namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A selector of the models that the <see cref="ITrainer"/> trains.
    /// </summary>
    public interface ITagSelector : IDisposable
    {
    }
}
