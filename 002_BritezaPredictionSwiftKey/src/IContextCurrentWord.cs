namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A split of text into its preceding context and the current word, made by the <see cref="ITokenizer"/> for prediction.
    /// </summary>
    public interface IContextCurrentWord : IDisposable
    {
    }
}
