/*
 * Callback receiving the new AtomCursor when the cursor changes.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Drawing
{
    public delegate void CursorChangedEventHandler(AtomCursor cursor);
}
