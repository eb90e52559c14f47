namespace PelteMex.Rubicon.Input;

/// <summary>
/// The modifier keys of a host input event, as the page reports them (altKey, ctrlKey, metaKey,
/// shiftKey).
/// </summary>
public class KeyStateEvent
{
    public bool AltKey { get; set; }

    public bool CtrlKey { get; set; }

    public bool MetaKey { get; set; }

    public bool ShiftKey { get; set; }
}
