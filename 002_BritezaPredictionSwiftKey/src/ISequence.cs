namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A sequence of tokens split from text by the <see cref="ITokenizer"/>, used for training, history and sentence segmentation.
    /// </summary>
    public interface ISequence : IDisposable
    {
    }
}
