namespace PelteMex.Rubicon;

/// <summary>
/// The input router that the screen-model helpers reach (InputManager); callers hold it only as a
/// reference.
/// </summary>
public interface IInputCommander
{
}
