/*
 * Builds a freeform button outline from mouse input and, once it is large enough, adds the button
 * to the page. Mouse presses and drags append vertices to a shared vertex list, and each change is
 * sent to the renderer as a preview command. With Ctrl held, each click fixes a point while the
 * last vertex follows the cursor. The outline is finished on mouse up, or on Ctrl release when
 * Ctrl points were used, and Escape or a too-small outline cancels it and disposes the button.
 */
using System;
using System.Drawing;
using System.Linq;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.AppManager
{
    public class UiFreeformCreationOp : UiOp
    {
        #region Constants
        /// <summary>
        /// Minimum distance from the last fixed vertex before a drag records a new one: last
        /// (10,10) and mouse (12,12) gives about 2.83, so the move is ignored.
        /// </summary>
        protected const int _minPointDelta = 3;
		/// <summary>
		/// Bounding box width and height must both reach this before the outline counts as created,
		/// so a 30x15 drag is rejected.
		/// </summary>
		protected const int _minAtomSize = 20;
		/// <summary>
		/// Extra margin on each side of the repaint rectangle, so outline strokes on the box edge
		/// are also redrawn.
		/// </summary>
		protected const int _boundingBoxOfs = 2;
        #endregion

        #region Declarations
        /// <summary>
        /// Set by the first mouse press; drag updates and the Ctrl-release finish only happen while
        /// this is true.
        /// </summary>
        protected bool _inFreeform;
		protected VertexArray _verticies;
		protected FreeformButton _freeformButton;
		/// <summary>
		/// Set by AddVertex once the size threshold is met and never cleared, so shrinking the
		/// outline afterwards still counts as created.
		/// </summary>
		protected bool _created;
		protected bool _mouseDown;
		protected bool _shiftState = false;
		protected bool _ctrlState = false;
        #endregion

        #region Constructors
        public UiFreeformCreationOp(DesignMode owner, FreeformButton freeformButton) : base(owner)
        {
            _inFreeform = false;
            _freeformButton = freeformButton;
            _created = false;
            _mouseDown = false;
            _verticies = new VertexArray();
            UpdateShiftState();

			// Mark the button as selected while it is being created.
			if (_freeformButton != null)
				_freeformButton.Selected = true;

			// Give guidance to user.
			_owner.SetStatusText("Drag to create button.  <Ctrl> to click individual points.", StatusTextType.Normal);
			_owner.CursorSet(AtomCursors.Cross);
        }
        #endregion

        #region Public Interface
        // Name of op.
        public override string Name
        {
            get { return "New Object"; }
        }
        #endregion

        #region Base Class Overrides
        // Start the freeform outline.
        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            UpdateShiftState();
            _mouseDown = true;

			// Only an empty list starts the outline; later Ctrl clicks extend the same list.
			if (_verticies.Length <= 0)
			{
				_inFreeform = true;
			}

            AddVertex(e.Location, false);
            // With Ctrl, a second copy is added to act as the moving vertex that OnMouseMove
            // overwrites, while the first copy stays fixed.
            if (_ctrlState)
                AddVertex(e.Location, false);

            return OpResult.Accepted;
        }

        // Add vertices as long as mouse drag is occuring
        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            UpdateShiftState();

            if (_inFreeform)
            {
                int index = _verticies.Length - 1;
                // In Ctrl mode the last vertex is the moving one, so distance is measured from the
                // fixed vertex before it.
                if (_ctrlState && _verticies.Length > 1)
                    index--;

                PointF p = _verticies[index];
                float deltaX = e.X - p.X;
                float deltaY = e.Y - p.Y;

                if ((float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY) < _minPointDelta)
                    return OpResult.Accepted;
                
				// In Ctrl mode this overwrites the moving vertex instead of appending.
				AddVertex(e.Location, _ctrlState);
                SendCommand(FreeformMoveState.Update);
            }

			return OpResult.Accepted;
        }

        // Drag ended? Generate closed freeform.
        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            _mouseDown = false;
            UpdateShiftState();

            // Releasing the button during Ctrl clicking keeps the op alive; OnKeyUp finishes the
            // outline when Ctrl is released.
            if (_ctrlState)
                return OpResult.Accepted;
            
            // Cancel here disposes the button, because the outline never reached the minimum size.
            if (!_created)
            {
                // Did not drag to big enough size, 
                // atom will not be created.
                Cancel(OpCancelReason.ObjectInvalid);
                return OpResult.Invalid;
            }

            OpResult result = DoneCreatingFreefrom();
            if (result == OpResult.Done)
                AtomAdded();
            return result;
        }

        // Cancel drag?
        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Invalid;
            }

            UpdateShiftState();
            return OpResult.Accepted;
        }

        public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
        {
            bool oldCtrl = _ctrlState;
            UpdateShiftState();

            // Finishes only when the Ctrl state actually changed, an outline exists and no button
            // is held, so releasing other keys does nothing.
            if (_ctrlState != oldCtrl && _inFreeform && !_mouseDown)
            {
                if(_verticies.Length > 1)
                {
                    // Repaints the current extent first, so the area covered by the removed vertex
                    // is cleared.
                    DoInvalidate();
                    // Drops the moving vertex that was following the cursor.
                    _verticies.Remove(_verticies.Length - 1);
                }
                OpResult result = DoneCreatingFreefrom();
                if (result == OpResult.Done)
                    AtomAdded();
                return result;
            }

            return OpResult.Accepted;
        }
        #endregion

        #region Protected Methods
        // Cancel this activity by doing a few things such as cleaning up any dangling objects, etc.
        public override void Cancel(OpCancelReason reason)
        {
            // Button not valid
            if (_freeformButton == null)
                return;

            // Tells the renderer to drop the preview outline.
            SendCommand(FreeformMoveState.Cancel);

            // Restore cursor and prepare to repaint atom.
            if (!_verticies.BoundingBox.IsEmpty)
            {
                _owner.CursorSet(AtomCursors.Default);
                DoInvalidate();
            }
            // The button is disposed whenever Cancel runs with a button, including the DoCancel
            // paths during finishing.
            _freeformButton.Dispose();
        }

        protected void UpdateShiftState()
        {
            bool shift = (KeyState.ModifierKeys & Keys.Shift) != 0;
            bool ctrl = (KeyState.ModifierKeys & Keys.Control) != 0;

            if (shift != _shiftState || ctrl != _ctrlState)
            {
                _shiftState = shift;
                _ctrlState = ctrl;
            }
        }

        /// <summary>
        /// Repaints the old extent before the change and the new extent after it, so a shrinking
        /// outline leaves no stale drawing.
        /// </summary>
        private void AddVertex(PointF p, bool setOnly)
        {
            DoInvalidate();
            if (setOnly)
	            _verticies.SetVertex((_verticies.Length - 1), p);
            else
                _verticies.Add(p);
            DoInvalidate();

			// See if atom constitutes a valid atom.
			if (_verticies.BoundingBox.Width >= _minAtomSize)
				if (_verticies.BoundingBox.Height >= _minAtomSize)
					_created = true;
        }

        private void DoInvalidate()
        {
            // Rounds to whole units, widens by the margin, then converts to screen space for the
            // owner.
            Rectangle invalidRect = Rectangle.Round(_verticies.BoundingBox);
            invalidRect.Inflate(_boundingBoxOfs, _boundingBoxOfs);
            _owner.Invalidate(_owner.PageToScreen(invalidRect));
        }

        private OpResult DoCancel()
        {
            Cancel(OpCancelReason.ObjectInvalid);
            return OpResult.Invalid;
        }

        private void SendCommand(FreeformMoveState state)
        {
            if (state == FreeformMoveState.Update)
            {
                // A preview needs at least two vertices to draw a segment.
                if (!_inFreeform || _verticies.Length <= 1)
                    return;

                // Each page vertex is converted to screen space and floored to whole pixels for
                // the render command.
                AtomPoint[] pts = _verticies.Verticies.Select((PointF v) =>
                    {
                        PointF p = new PointF(v.X, v.Y);
                        p = _owner.PageToScreenF(p);

                        return new AtomPoint((int)Math.Floor(p.X), (int)Math.Floor(p.Y));
                    }).ToArray();

                FreeformCreationCommand command = new FreeformCreationCommand(_freeformButton, state, pts);
                _owner.AtomCommander.SendCommandAsync(command);
            }
            else
                _owner.AtomCommander.SendCommandAsync(new FreeformCreationCommand(_freeformButton, state, null));
        }

        /// <summary>
        /// Checks the size flag and a three-vertex minimum; Reduce can drop the count below three,
        /// so the count is checked again afterwards.
        /// </summary>
        protected OpResult DoneCreatingFreefrom()
        {
			// Agsolutley no reason to live!
			if (!_created || _verticies.Length < 3)
				return DoCancel();

			// Reduce freeform verticies to a <= representation,
			// if required.
			_verticies.Reduce();
			if (_verticies.Length < 3)
				return DoCancel();

			// Get bounding box of freeform, adjust page to grid.
			Rectangle boundingBox = Rectangle.Round(_verticies.BoundingBox);
        	// The grid-expanded box is stored in page client coordinates, and AtomAdd receives its
        	// location converted back to screen space.
        	_owner.ExpandToGrid(ref boundingBox);
			boundingBox.Location = _owner.Owner.MainWindow.CurrentPage.LocalToClient(boundingBox.Location);
        	_freeformButton.BoundingBox = boundingBox;

			// Offically add button now.
            if (!_owner.AtomAdd(_freeformButton, _owner.PageToScreen(_owner.Owner.MainWindow.CurrentPage.ClientToLocal(_freeformButton.BoundingBox.Location)), false))
				return DoCancel();

            // Runs after a successful add, and before the vertices are normalized.
            _freeformButton.ValidateName();

            // Make it selected and officially part of editing session.				
            _owner.SelectionAdd(_freeformButton, false, true);

			// Take reslution order of verticies and turn them in 
			// points ready for external consumption --> 0.0 to 1.0.
			_verticies.Normalize();

			// Add freeform to freeform button.
			_freeformButton.SetVerticies(_verticies);

			// Need a reinitialization of freeform shape since we have changed resolution
			// of local control variables.
			_owner.MakeDirty(_freeformButton);

            // The Complete command is sent last, after the button has its bounding box, vertices
            // and dirty state.
            SendCommand(FreeformMoveState.Complete);
            return OpResult.Done;
        }
        #endregion

        #region Private Methods
        private void AtomAdded()
        {
            // Reports the addition to the owner along with the tool that is currently active.
            _owner.AtomAdded(_owner.CurrentTool);
        }
        #endregion
    }
}
