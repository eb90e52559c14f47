using System;
using System.Drawing;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Routes input to the atom's in-place editor while the pointer is inside it, and falls back to
    /// normal selection handling outside it or when no editor was started.
    /// </summary>
    public class UiEditInPlaceOp : UiSelectionOp
    {
        #region Declarations
        /// <summary>Currently active atom. </summary>
        protected Atom.Atom _atom;

        /// <summary>Editor for current EIP. </summary>
        protected Atom.Atom _editor;

        /// <summary>True once the editor received an edit. </summary>
        public bool DidEdit;
        #endregion

        #region Constructors
        public UiEditInPlaceOp(DesignMode owner, Atom.Atom atom, Point p, bool dynamic) : base(owner, dynamic)
        {
            _atom = atom;

            if (_atom != null)
            {
                // Get local mouse point.
                Point cell = owner.PageToScreen(p);
                _atom.ScreenToLocal(ref cell);

                // Start EIP.
                _editor = _atom.EditInPlace(EditInPlaceCmd.Start, cell);

                // Selection list has changed.
                _owner.SelectionAdd(_atom, false);
            }
        }
        #endregion

        #region Public Interface
        public Atom.Atom Editor { get { return _editor; } }
        public Atom.Atom Atom { get { return _atom; } }

        /// <summary>
        /// True if there is no editor or the editor returned false
        /// from EditInPlacePersists; signals to the op manager that
        /// further mouse processing should not occur.  Needed
        /// at sys button down for dynamic hotspot button.
        /// </summary>
        public bool AbortImmediately
        {
            // A null editor counts as aborting, so callers can test this straight after
            // construction.
            get { return _editor == null || !_editor.EditInPlacePersists(); }
        }
        #endregion

        #region Base Class Overrides
        public override OpResult OnSysButtonDown(SysButton eBtn, ref IOp newOp)
        {
            if (_editor != null)
                _editor.OnSysButtonDown(eBtn);
            return OpResult.Accepted;
        }

        // Name of this operation.
        public override string Name
        {
            get { return "Edit in Place"; }
        }

        // Check for click in editor atom.
        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            // PointInEditor returns false when there is no editor, so dereferencing _editor here
            // is safe from null.
            if (PointInEditor(e.Location))
                _editor.OnMouseDown(EditorMouseArg(e));

            // We get the click if editor not active.
            else if (_editor == null)
                return base.OnMouseDown(e, ref newOp);

            return OpResult.Accepted;
        }

        // Hand move off to editor in editor is active.
        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (PointInEditor(e.Location))
            {
                _editor.OnMouseMove(EditorMouseArg(e));
                return OpResult.Accepted;
            }

            return base.OnMouseMove(e, ref newOp);
        }

        // Edit point?  Hand off, otherwise EndEditInPlace.
        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            // A release outside the editor ends the edit and then replays move, down and up
            // through the selection handling, so the same click can start the next operation.
            if (!PointInEditor(e.Location))
            {
                // Complete edit operation.
                Cancel(OpCancelReason.EditComplete);

                // Let's se what new operation the user is starting.
                OpResult result = base.OnMouseMove(e, ref newOp);
                if (result == OpResult.Accepted)
                    result = base.OnMouseDown(e, ref newOp);
                if (result == OpResult.Accepted)
                    result = base.OnMouseUp(e, ref newOp);
                // Accepted from the replayed click becomes Done so this op is removed; any other
                // result is passed through.
                if (result == OpResult.Accepted)
                    result = OpResult.Done;
                return result;
            }

            _editor.OnMouseUp(EditorMouseArg(e));
            return OpResult.Accepted;
        }

        // Double click?  Hand off to active edit.
        public override OpResult OnMouseDoubleClick(MouseEventArgs e, ref IOp newOp)
        {
            if (!PointInEditor(e.Location))
                return base.OnMouseDoubleClick(e, ref newOp);

            _editor.OnMouseDoubleClick(EditorMouseArg(e));
            return OpResult.Accepted;
        }

        // Hand off key pressed to editor.
        public override OpResult OnKeyPress(KeyPressEventArgs e, ref IOp newOp)
        {
            if (_editor == null)
                return base.OnKeyPress(e, ref newOp);

            _editor.OnKeyPress(e);
            // Only key presses mark an edit; key downs that the editor handles do not set DidEdit.
            DidEdit = true;
            return OpResult.Accepted;
        }

        // Hand off key down to editor.
        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (_editor == null)
                return base.OnKeyDown(e, ref newOp);

            // Cancel is checked before complete, so a key that matches both cancels the edit.
            if (_editor.KeyCancelsEditInPlace(e))
            {
                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Done;
            }

            if (_editor.KeyCompletesEditInPlace(e))
            {
                Cancel(OpCancelReason.EditComplete);
                return OpResult.Done;
            }

            _editor.OnKeyDown(e);
            return OpResult.Accepted;
        }

        // Hand off key up to editor.
        public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            if (_editor == null)
                return base.OnKeyUp(e, ref newOp);

            _editor.OnKeyUp(e);
            return OpResult.Accepted;
        }

        // Lost focus?  Finish edit in place and exit op.
        public override OpResult OnLostFocus(ref IOp newOp)
        {
            Cancel(OpCancelReason.EditComplete);
            return OpResult.Done;
        }

        // Cancel editing.
        public override void Cancel(OpCancelReason reason)
        {
            if (reason == OpCancelReason.EditComplete)
            {
                // The undo point is set after EndEdit, so it holds the finished text; EndEdit has
                // already marked the atom dirty.
                EndEdit();

                if (DidEdit)
                    _owner.SetUndoPoint(Name, null);
                return;
            }

            if (reason == OpCancelReason.EscapePressed)
                DidEdit = false;

            // Reset editor.
            if (_atom != null)
            {
                _atom.EditInPlace(EditInPlaceCmd.Cancel, new Point(0, 0));
                _editor = null;
                _atom = null;
            }

            // Base class cancel tasks.
            base.Cancel(reason);
        }

        /// <summary>
        /// Safe to call more than once: after the first call _atom is null and nothing happens.
        /// </summary>
        public void EndEdit()
        {
            // End edit in place.
            if (_atom != null)
            {
                _atom.EditInPlace(EditInPlaceCmd.Finish, new Point(0, 0));

                if (DidEdit)
                    _owner.MakeDirty(_atom);

                _editor = null;
                _atom = null;
            }
        }
        #endregion

        #region Protected Methods
        // Changes mouse event to local point.
        protected MouseEventArgs EditorMouseArg(MouseEventArgs e)
        {
            Point local = GetEditorLocalPoint(e.Location);
            return new MouseEventArgs(e.Button, e.Clicks, local.X, local.Y, e.Delta);
        }

        // Returns true if point is in editor.
        protected bool PointInEditor(Point p)
        {
            // No editor atom?
            if (_editor == null)
                return false;

            // iff editor has capture, always capture mouse
            if (_editor.MouseCapture)
                return true;

            // Check if pin within editor occupied space.
            bool pointInObject = false;
            AtomCursor pCursor = AtomCursors.IBeam;
            Point editLocal = GetEditorLocalPoint(p);
            // The I-beam is only a default; the editor may replace the cursor, which is applied
            // only when the point lies in it.
            _editor.ClientCursor(editLocal, true, ref pCursor, ref pointInObject);
            if (pointInObject)
                _owner.CursorSet(pCursor);
            return pointInObject;
        }

        // Converts p to editor local coords.
        protected Point GetEditorLocalPoint(Point p)
        {
            if (_editor == null)
                return p;

            // Mouse is in screen coords, atom calcs are in local.
            Point cell = _owner.PageToScreen(p);
            if (_editor != null)
                _editor.ScreenToLocal(ref cell);
            return cell;
        }
        #endregion
    }
}
