/*
 * Base of a chain of input handlers. Each handler forwards every mouse, key, drag, selection and
 * system-button event to the next handler it targets, and subclasses override only the events they
 * want to intercept. SetTarget links handlers in both directions: it stores the next handler and,
 * when that handler is an InputHandler, gives it a back reference. When no target is set, events
 * stop silently at this handler.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using System;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Atom
{

    public abstract class InputHandler : IInputHandler
    {
        /*****************************/
        #region protected variables
        protected IInputHandler _targetHandler;
        /// <summary>
        /// Handler that forwards to this one; it is written by that handler's SetTarget, not by
        /// this one's.
        /// </summary>
        protected IInputHandler _prevHandler;
        /// <summary>
        /// Atom the events concern; subclasses take its main window from it.
        /// </summary>
        protected Atom _targetAtom;
        #endregion protected variables
        /*****************************/

        #region Methods
        /*****************************/

        public virtual void SetTarget(IInputHandler targetHandler, Atom targetAtom)
        {
            // Before retargeting, the old next handler receives this handler's own predecessor, so
            // it no longer points back here. For example, with chain A to B to C, calling
            // B.SetTarget(D) leaves C's back link pointing at A.
            if (_targetHandler is InputHandler inputHandler)
                inputHandler._prevHandler = _prevHandler as InputHandler;


            _targetHandler = targetHandler;
            // The new next handler points back here, so both directions of the link stay in step.
            if (_targetHandler is InputHandler ih)
                ih._prevHandler = this;


            _targetAtom = targetAtom;
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
            // Every forwarder below follows this pattern and drops the event when there is no next
            // handler.
            if (_targetHandler != null)
                _targetHandler.OnMouseDown(e);
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseMove(e);
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseUp(e);
        }

        public virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnMouseDoubleClick(e);
        }

        public virtual void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnSelect(type, selected, id, e);
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyDown(e);
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyUp(e);
        }

        public virtual void OnKeyPress(KeyPressEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnKeyPress(e);
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragEnter(e);
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragOver(e);
        }

        public virtual void OnDragDrop(DragEventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragDrop(e);
        }

        public virtual void OnDragLeave(System.EventArgs e)
        {
            if (_targetHandler != null)
                _targetHandler.OnDragLeave(e);
        }

        // Drags that the host draws itself arrive as visual drags and are handled as ordinary drag
        // and drop, so each handler of the chain (the design mode among them) sees them.

        public virtual void OnVisualDragEnter(DragEventArgs e) => OnDragEnter(e);

        public virtual void OnVisualDragOver(DragEventArgs e) => OnDragOver(e);

        public virtual void OnVisualDragDrop(DragEventArgs e) => OnDragDrop(e);

        public virtual void OnVisualDragLeave(DragEventArgs e) => OnDragLeave(e);

        /// <summary>
        /// System buttons are device-level switches; the gaze and mouse-pause methods catch some of
        /// them before they reach this forwarder.
        /// </summary>
        public virtual void OnSysButtonDown(SysButton eBtn)
        {
            if (_targetHandler != null)
                _targetHandler.OnSysButtonDown(eBtn);
        }

        public virtual void OnSysButtonUp(SysButton eBtn)
        {
            if (_targetHandler != null)
                _targetHandler.OnSysButtonUp(eBtn);
        }
        #endregion Methods
        /*****************************/
    }
}
