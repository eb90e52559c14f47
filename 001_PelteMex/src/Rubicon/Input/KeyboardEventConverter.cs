using System.Collections.Generic;
using PelteMex.AtlasCore.Base.Input;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Converts host keyboard events (page "code" and "key" names) to the engine's key event args;
/// key codes are the virtual-key numbers that Keys uses.
/// </summary>
public static class KeyboardEventConverter
{
    private static readonly Dictionary<string, int> NamedKeys = new()
    {
        ["Backspace"] = 8, ["Tab"] = 9, ["Enter"] = 13, ["NumpadEnter"] = 13, ["Pause"] = 19,
        ["CapsLock"] = 20, ["Escape"] = 27, ["Space"] = 32, [" "] = 32, ["PageUp"] = 33,
        ["PageDown"] = 34, ["End"] = 35, ["Home"] = 36, ["ArrowLeft"] = 37, ["ArrowUp"] = 38,
        ["ArrowRight"] = 39, ["ArrowDown"] = 40, ["Insert"] = 45, ["Delete"] = 46,
        ["Shift"] = 16, ["ShiftLeft"] = 16, ["ShiftRight"] = 16,
        ["Control"] = 17, ["ControlLeft"] = 17, ["ControlRight"] = 17,
        ["Alt"] = 18, ["AltLeft"] = 18, ["AltRight"] = 18,
        ["Meta"] = 91, ["MetaLeft"] = 91, ["MetaRight"] = 92, ["ContextMenu"] = 93,
        ["NumpadMultiply"] = 106, ["NumpadAdd"] = 107, ["NumpadSubtract"] = 109,
        ["NumpadDecimal"] = 110, ["NumpadDivide"] = 111, ["NumLock"] = 144, ["ScrollLock"] = 145,
        ["Semicolon"] = 186, ["Equal"] = 187, ["Comma"] = 188, ["Minus"] = 189, ["Period"] = 190,
        ["Slash"] = 191, ["Backquote"] = 192, ["BracketLeft"] = 219, ["Backslash"] = 220,
        ["BracketRight"] = 221, ["Quote"] = 222,
    };

    public static KeyEventArgs ToEventArgs(KeyboardEvent e)
    {
        var keyCode = GetKeyCode(e);
        var modifiers = GetModifiers(e);
        return new KeyEventArgs(keyCode | modifiers, keyCode, modifiers, (int)keyCode, e.CtrlKey, e.AltKey, e.ShiftKey);
    }

    /// <summary>
    /// A key that types one character gives a key press; named keys (Enter, Backspace, arrows ...)
    /// and Ctrl/Meta shortcuts give none. Ctrl with Alt is AltGr and still types.
    /// </summary>
    public static KeyPressEventArgs? ToKeyPressEventArgs(KeyboardEvent e)
    {
        if (e.Key is not { Length: 1 } || char.IsControl(e.Key[0]))
            return null;
        if (e.MetaKey || (e.CtrlKey && !e.AltKey))
            return null;
        return new KeyPressEventArgs(e.Key[0]);
    }

    public static Keys GetModifiers(KeyStateEvent e)
    {
        Keys modifiers = 0;
        if (e.ShiftKey) modifiers |= Keys.Shift;
        if (e.CtrlKey) modifiers |= Keys.Control;
        if (e.AltKey) modifiers |= Keys.Alt;
        return modifiers;
    }

    /// <summary>
    /// The physical code is preferred (it does not change with Shift or layout); the key name is
    /// the fallback for hosts that send no code.
    /// </summary>
    private static Keys GetKeyCode(KeyboardEvent e)
    {
        var code = e.Code ?? string.Empty;
        if (code.Length == 4 && code.StartsWith("Key") && char.IsAsciiLetterUpper(code[3]))
            return (Keys)code[3];
        if (code.Length == 6 && code.StartsWith("Digit") && char.IsAsciiDigit(code[5]))
            return (Keys)code[5];
        if (code.Length == 7 && code.StartsWith("Numpad") && char.IsAsciiDigit(code[6]))
            return (Keys)(96 + code[6] - '0');
        if (TryFunctionKey(code, out var fKey) || NamedKeys.TryGetValue(code, out fKey))
            return (Keys)fKey;

        var key = e.Key ?? string.Empty;
        if (key.Length == 1 && char.IsAsciiLetterOrDigit(key[0]))
            return (Keys)char.ToUpperInvariant(key[0]);
        if (TryFunctionKey(key, out fKey) || NamedKeys.TryGetValue(key, out fKey))
            return (Keys)fKey;
        return 0;
    }

    private static bool TryFunctionKey(string name, out int keyCode)
    {
        keyCode = 0;
        if (name.Length < 2 || name[0] != 'F' || !int.TryParse(name.AsSpan(1), out var n) || n < 1 || n > 24)
            return false;
        keyCode = 111 + n;
        return true;
    }
}
