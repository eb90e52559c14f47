namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A description of a static or dynamic model set, loaded into an <see cref="ISession"/>.
    /// </summary>
    public interface IModelSetDescription : IDisposable
    {
    }
}
