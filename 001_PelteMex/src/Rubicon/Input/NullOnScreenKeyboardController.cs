using PelteMex.Atom;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Keyboard controller for hosts whose platform shows its own keyboard: showing and hiding do
/// nothing.
/// </summary>
public class NullOnScreenKeyboardController : IOnScreenKeyboardController
{
    public void ShowKeyboard(KeyboardIntent keyboardIntent)
    {
    }

    public void HideKeyboard()
    {
    }
}
