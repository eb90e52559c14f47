using PelteMex.Atom;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// The app-mode <see cref="InputHandler"/>.
/// </summary>
internal class AppModeInputHandler : InputHandler
{
    public AppModeInputHandler()
    {
    }
}
