using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Helper class for converting COM source event enums to Modern-style classes. Reduces
/// interface-dependencies to Modern-style classes.
/// </summary>
public static class DragEventConverter
{
    /// <summary>
    /// The allowed and the effective effects are both Scroll, Move and Copy. Modifier keys come
    /// from the shared static key state, not from the event.
    /// </summary>
    public static PelteMex.AtlasCore.Base.Input.DragEventArgs ToEventArgs(MouseEvent args, DataObjectHelper doh)
    {
        return new PelteMex.AtlasCore.Base.Input.DragEventArgs(
            doh,
            (int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys,
            args.X,
            args.Y,
            DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy,
            DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy);
    }
}
