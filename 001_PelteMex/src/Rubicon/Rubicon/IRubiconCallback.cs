namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// A callback into the page, made by <see cref="IRubiconCallbackFactory"/> and handed to the host
/// with a command or request; the host invokes it, the engine only passes it on.
/// </summary>
public interface IRubiconCallback
{
}
