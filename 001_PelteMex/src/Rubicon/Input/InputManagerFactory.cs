/*
 * Both the instance method and the static method return the single shared InputManager instance.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input;

[RubiconObjectProxyable]
public class InputManagerFactory
{    
    public InputManager Factory()
    {
        return Instance();
    }

    public static InputManager Instance()
    {
        return InputManager.Instance;
    }
}
