namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// Interface for calling an application event.
/// </summary>
/// <typeparam name="TEvent">Event type.</typeparam>
public interface IRubiconEvent<in TEvent> : IDisposable
{
    /// <summary>
    /// Raise an event with the given parameters.
    /// </summary>
    /// <param name="param">Event parameter.</param>
    /// <returns>Task to wait on the action completion.</returns>
    Task RaiseAsync( TEvent param );
    
    /// <summary>
    /// Raise an event with the given parameters synchronously.
    /// </summary>
    /// <param name="param">Event parameter.</param>
    void RaiseSync( TEvent param );
}
