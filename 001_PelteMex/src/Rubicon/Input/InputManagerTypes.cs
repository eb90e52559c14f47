/*
 * Keyboard events add key, code and repeat to key-state events. The tracker keeps only the
 * modifier keys derived from the latest event it was given.
 */
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input;

public class KeyboardEvent : KeyStateEvent
{
    public string? Key { get; set; }

    public string? Code { get; set; }

    public bool Repeat { get; set; }
}

public class KeyboardStateTracker : IKeyboardStateTracker
{
    public void Update(KeyStateEvent keyboardEvent)
    {
        ModifierKeys = KeyboardEventConverter.GetModifiers(keyboardEvent);
    }

    public Keys ModifierKeys { get; private set; }
}
