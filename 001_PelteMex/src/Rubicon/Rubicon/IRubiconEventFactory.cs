namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// Factory for interacting with events defined on applications.
/// </summary>
public interface IRubiconEventFactory
{
    /// <summary>
    /// Create an event interface for a specified event name. Dispose of this interface when you no longer require it.
    /// </summary>
    /// <typeparam name="TEvent">Event type to create interface for.</typeparam>
    /// <returns>Interface for calling the specified event.</returns>
    IRubiconEvent<TEvent> Create<TEvent>() where TEvent : class;
}
