/*
 * Adds atoms produced by a design tool provider to the current page, through either click-and-drag
 * sizing or drag and drop, and also clears the contents of selected containers. On the click path,
 * OnMouseDown calls StartPlacement to create and position the atoms. Moving past three pixels
 * selects them, groups them with BinSelections, and resizes them through DoSize. OnMouseUp then
 * inserts each atom into the container found under its corner. On the drop path, OnDragEnter
 * builds MoveOpItems, OnDragOver moves them, and OnDragDrop ends the moves and commits the
 * provider. A non-null _moveItems marks the drop path, and the mouse handlers stand aside while it
 * is set; Cancel disposes every created atom either way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AtlasCore.AppManager.Ops;
using PelteMex.AtlasCore.Base.Input;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.AppManager
{
    #region Placement Op

    public class UiAtomPlacementOp : UiOp
    {
        /// <summary>
        /// Pixels the pointer must exceed on either axis after the press before sizing starts.
        /// </summary>
        private const int _minSizeDelta = 3;

        private const int ShiftKeyMask = 0x10000;
        private const int ControlKeyMask = 0x20000;

        /// <summary>
        /// Atoms returned by the provider. Non-empty whenever StartPlacement has succeeded, and
        /// every later handler iterates it.
        /// </summary>
        private ToolItem[]            _toolItemCollection;
        private IDesignToolProvider   _toolProvider;
        /// <summary>
        /// Grid-snapped placement point. Once sizing starts it is shifted by the group's extents,
        /// so resize offsets are measured from the bottom-right corner.
        /// </summary>
        private Point                 _startPoint;
        /// <summary>
        /// Set by the first press so that later presses do nothing. OnMouseUp cancels if it is
        /// still false.
        /// </summary>
        private bool                  _placed;
        private bool                  _sizing;
        /// <summary>
        /// Union of the atoms' bounding boxes, taken when sizing starts.
        /// </summary>
        private Rectangle             _screenRect;
        private readonly DesignTool   _designTool;

        /// <summary>
        /// Filled by BinSelections from the selection list when sizing begins, then passed to
        /// ResizeCenteringItems on every move.
        /// </summary>
        private readonly List<CenteringBin>  _bins;
        private readonly List<CenteringItem> _items;

        /// <summary>
        /// Set only on the drag-and-drop path, and cleared again by Cancel.
        /// </summary>
        private List<MoveOpItem> _moveItems;

        public UiAtomPlacementOp(DesignMode owner, DesignTool designTool) 
            : base (owner)
        {
            _designTool = designTool;
            _placed = false;
            _sizing = false;
            _bins = new List<CenteringBin>();
            _items = new List<CenteringItem>();
            _moveItems = null;
            _owner.CursorSet(AtomCursors.Hand);
        }

        public override string Name
        {
            get { return "New Object"; }
        }

        public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
        {
            // Only the first press places atoms. The selection is cleared beforehand so the new
            // atoms can be selected by themselves.
            if (_placed)
                return OpResult.None;
            _placed = true;
            _owner.SelectionsRemoveAll(true);

            if (!StartPlacement(e.Location, true, new DesignToolAtomToolProvider(_designTool, _owner.TranslationService)))
                return OpResult.Cancel;

            _owner.CursorSet( AtomCursors.SizeNWSE );
            return OpResult.None;
        }

        public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
        {
            if (_moveItems != null)
                return OpResult.None;

            if (_placed && !_sizing)
            {
                // Compares the raw pointer with the snapped start point, so the threshold is
                // measured from the grid position.
                if (Math.Abs(e.X - _startPoint.X) > _minSizeDelta || Math.Abs(e.Y - _startPoint.Y) > _minSizeDelta)
                {
                    _sizing = true;
                    foreach (ToolItem toolItem in _toolItemCollection)
                    {
                        if (_screenRect.IsEmpty)
                            _screenRect = toolItem.TargetAtom.BoundingBox;
                        else
                            _screenRect = Rectangle.Union(toolItem.TargetAtom.BoundingBox, _screenRect);
                    }

                    // The new atoms are selected together so BinSelections can group them from the
                    // owner's selection list.
                    foreach( ToolItem toolItem in _toolItemCollection )
                    {
                        _owner.SelectionAdd(toolItem.TargetAtom, true, false, true);
                    }

                    _owner.SelectionChangeNotify();
                    _owner.SetCoordinateText(null);
                    BinSelections( _owner.SelectionList, _bins, _items );
                    // Example: a start of (100,100) with extents 40x30 becomes (140,130). A
                    // pointer at (150,130) then gives a resize offset of (10,0).
                    _startPoint.X += _bins[0].ExtentsRect.Width;
                    _startPoint.Y += _bins[0].ExtentsRect.Height;

                    // The move that starts sizing does not resize anything itself.
                    return OpResult.None;
                }
            }

            if (_sizing)
            {
                DoSize(e.Location);
                _owner.SetCoordinateText(null);
            }

            return OpResult.None;
        }

        public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
        {
            // Mouse up during a drop, or without a press, ends the op with no insertion.
            if ( _moveItems != null || !_placed )
                return OpResult.Cancel;
            _owner.CursorSet(AtomCursors.Default);

            foreach( ToolItem toolItem in _toolItemCollection )
            {
                Atom.Atom atom = toolItem.TargetAtom;
                Rectangle atomRect = atom.BoundingBox;
                // The bounding box location is turned into the parent's local coordinates, then
                // used as a page rectangle to pick the insert position.
                atomRect.Location = atom.Parent.ClientToLocal(atomRect.Location);
                Point point = new Point(atom.ScreenRect.X, atom.ScreenRect.Y);

                // Finds a container under the atom's screen top-left corner. The predicate rules
                // out every new atom and its descendants, so an atom cannot land inside itself or
                // another new atom. The cast yields null when the hit is not an AtomOpen.
                AtomOpen parent = _owner.HitTestForParent(point, 0, atom, checkAtom =>
                {
                    foreach (ToolItem item in _toolItemCollection)
                    {
                        if (item.TargetAtom == checkAtom || checkAtom.HasAncestor(item.TargetAtom, true))
                            return false;
                    }
                    return true;
                })
                       as AtomOpen;

                PelteMex.Atom.Button button = parent as PelteMex.Atom.Button;

                // A symbol dropped on a standard or group button asks how to combine with that
                // button's symbol; a cancel there removes the new atom and ends the op.
                if (button != null && atom.GetType() == typeof(SmartSym)
                    && (button.ButtonType == ButtonType.Standard || button.ButtonType == ButtonType.Group))
                {
                    // ExecuteOp returns the user's choice; Replace and AddTo both insert the
                    // symbol into the button.
                    ButtonSymbolPlacementOp symPlacement = new ButtonSymbolPlacementOp(button, (SmartSym)atom, null);
                    ButtonPlacementOpResult result = symPlacement.ExecuteOp();

                    if (result == ButtonPlacementOpResult.Replace || result == ButtonPlacementOpResult.AddTo)
                    {
                        AtomInsertPos i = parent.GetInsertPos(_owner.PageToScreenF(atomRect));
                        parent.InsertAtPos(atom, i, null);
                        atom.ParentSubClassIdChanged();

                        // A grid-laid-out parent is selected instead of the atom, as in the
                        // general branch below.
                        if (parent.LayoutType == AtomLayoutType.Grid)
                            _owner.SelectionAdd(parent, false, false, true);
                    }
                    else if (result == ButtonPlacementOpResult.Canceled)
                    {
                        if (atom.Parent != null)
                            atom.Parent.RemoveChild(atom);
                        // Returns at once, so any later tool items are left unprocessed and
                        // AtomAdded is not reported.
                        return OpResult.Cancel;
                    }
                }
                else if (parent != null)
                {
                    // If no container was found, the atom stays on the current page set by
                    // StartPlacement.
                    AtomInsertPos i = parent.GetInsertPos(_owner.PageToScreenF(atomRect));
                    parent.InsertAtPos(atom, i, null);
                    atom.ParentSubClassIdChanged();

                    if (parent.LayoutType == AtomLayoutType.Grid)
                        _owner.SelectionAdd(parent, false, false, true);
                }

                toolItem.TargetAtom.AfterResize();
                toolItem.TargetAtom.ValidateName();
                AtomLayoutType type = AtomLayoutType.FreeForm;
                if (toolItem.TargetAtom.Parent != null)
                {
                    type = toolItem.TargetAtom.Parent.LayoutType;
                }
                // Grid layouts take the parent as the selected item. Free-form and page-level
                // atoms are selected directly.
                _owner.SelectionAdd(type == AtomLayoutType.Grid ? toolItem.TargetAtom.Parent : toolItem.TargetAtom, true, false, true);
                _owner.MakeDirty(toolItem.TargetAtom);
            }

            // Selection updates and notification run once after all atoms are handled, followed by
            // AtomAdded reporting the current tool.
            _owner.SelectionsUpdate();
            _owner.SelectionChangeNotify();
            _owner.SetCoordinateText(null);
            AtomAdded();
            return OpResult.Do;
        }

        public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
        {
            if (e.KeyCode == AtlasCore.Base.RubiconRefactorInterfaces.Keys.Escape)
            {
                Cancel(OpCancelReason.EscapePressed);
                return OpResult.Cancel;
            }

            return OpResult.None;
        }

        /// <summary>
        /// Returning true routes the drag events below to this op.
        /// </summary>
        public override bool SupportDragDrop()
        {
            return true;
        }

        public override OpResult OnDragEnter(DragEventArgs e, ref IOp newOp)
        {
            // A repeated enter while a drop is already in progress is ignored, so atoms are not
            // created twice.
            if (_moveItems != null)
                return OpResult.None;

            if (!e.Data.HasType(typeof(IDesignToolProvider)))
                return OpResult.Cancel;

            Point screenPos = new Point(e.X, e.Y);
            // Normalization is off, so each atom is placed at the start point plus its AtomOffset.
            if (!StartPlacement(screenPos, false, e.Data.GetData<IDesignToolProvider>()))
                return OpResult.Cancel;

            _moveItems = new List<MoveOpItem>(_toolItemCollection.Length);
            PointF objPos = _owner.PageToScreenF(screenPos);
            foreach (ToolItem toolItem in _toolItemCollection)
            {
                // Every move item starts from the same converted drop position, so the group moves
                // as a unit.
                _moveItems.Add(new MoveOpItem(toolItem.TargetAtom, null, objPos, false, false, _owner));
            }

            _owner.SelectionsShow(false); // don't show selections while dragging.
            // Start must be sent before any DoMove so the renderer begins tracking these items.
            _owner.AtomCommander.SendCommandAsync( new AtomMoveCommand(_moveItems, AtomMoveState.Start) );

            e.Effect = DragDropEffects.Move;
            return OpResult.None;
        }

        public override OpResult OnDragOver(DragEventArgs e, ref IOp newOp)
        {
            if (!e.Data.HasType(typeof(IDesignToolProvider)) || _toolItemCollection == null || _toolItemCollection.Length == 0)
                return OpResult.Cancel;

            PointF newPos = new PointF(e.X, e.Y);
            // Only the first item's snap is applied, and the resulting position is used for all
            // items.
            _owner.SnapMoveToGrid(ref newPos, _moveItems[0]);
            PointF pos = _owner.PageToScreenF(newPos);

            foreach (MoveOpItem item in _moveItems)
            {
                item.Move(pos, false, null);
            }

            _owner.AtomCommander.SendCommandAsync( new AtomMoveCommand(_moveItems, AtomMoveState.DoMove) );
            return OpResult.None;
        }

        public override OpResult OnDragDrop(DragEventArgs e, ref IOp newOp)
        {
            if (!e.Data.HasType(typeof(IDesignToolProvider)) || _toolItemCollection == null || _toolItemCollection.Length == 0)
                return OpResult.Cancel;

            // The old selection is cleared without notification, which is sent once after the
            // loop.
            _owner.SelectionsRemoveAll(false, false);

            foreach (MoveOpItem item in _moveItems)
            {
                // Only items whose EndMove succeeds get a validated name, are marked dirty and are
                // selected; a grid parent is selected instead of the atom.
                if (item.EndMove(false, false))
                {
                    item.Atom.ValidateName();
                    item.Atom.ParentSubClassIdChanged();
                    _owner.MakeDirty(item.Atom);
                    _owner.SelectionAdd(item.CurParent.LayoutType == AtomLayoutType.Grid ? item.CurParent : item.Atom, true, false, false);
                }
            }

            _owner.SelectionChangeNotify();
            _owner.SelectionsShow(true);
            // EndMove is sent after selections are shown again. CommitOp then tells the provider
            // the placement was kept.
            SendEndMove();

            _toolProvider?.CommitOp();

            AtomAdded();
            return OpResult.Do;
        }

        private void SendEndMove()
        {
            _owner.AtomCommander.SendCommandAsync( new AtomMoveCommand(_moveItems, AtomMoveState.EndMove) );
        }

        public override OpResult OnDragLeave(EventArgs e, ref IOp newOp)
        {
            Cancel(OpCancelReason.DragDropCanceled);
            return OpResult.Cancel;
        }

        public override void Cancel(OpCancelReason reason)
        {
            // Nothing was created, so there is nothing to undo.
            if (_toolItemCollection == null || _toolItemCollection.Length == 0)
                return;

            if (_moveItems != null)
            {
                foreach (MoveOpItem item in _moveItems)
                {
                    // On the drop path, moves are cancelled and EndMove is sent to stop the
                    // renderer tracking them. Clearing _moveItems lets the mouse handlers work
                    // again.
                    item.CancelMove(false);
                }

                SendEndMove();
                _moveItems = null;
            }
            else if (_placed)
            {
                _owner.CursorSet(AtomCursors.Default);

                // If sizing had started, the atoms were selected and must now be deselected.
                if (_sizing)
                {
                    foreach (ToolItem toolItem in _toolItemCollection)
                    {
                        _owner.SelectionRemove(toolItem.TargetAtom, false, true);
                    }
                    _owner.SelectionChangeNotify();
                }
                else
                {
                    _owner.Invalidate(_owner.PageToScreen(_screenRect));
                }
            }

            foreach( ToolItem toolItem in _toolItemCollection )
            {
                // Every created atom is detached from its parent and disposed, whichever path was
                // taken. CancelOp then tells the provider.
                toolItem.TargetAtom.Parent = null;
                toolItem.TargetAtom.Dispose();
            }

            _owner.SetCoordinateText(null);
            _toolProvider?.CancelOp();
        }

        private bool StartPlacement(Point startPoint, bool normalizeItems, IDesignToolProvider provider)
        {
            // Fails when there is no current page or the provider returns no atoms. Callers then
            // cancel the op.
            if (_owner.Owner.MainWindow.CurrentPage == null)
                return false;

            _toolProvider = provider;
            _toolItemCollection = provider.GetToolAtoms( _owner.Owner.MainWindow );

            if (_toolItemCollection == null || _toolItemCollection.Length == 0)
                return false;

            // Snapped with the bottom-left reference; the result becomes the placement origin.
            _owner.SnapToGrid(ref startPoint, DesignSnapType.BottomLeft);
            _startPoint = startPoint;

            Point offsetPoint = Point.Empty;

            if (normalizeItems)
            {
                // offsetPoint starts at (0,0) and only takes negative left or top values. Example:
                // an atom with X -20 and AtomOffset 0 is placed at start + 20, so the group does
                // not extend left of the start point.
                foreach (ToolItem toolItem in _toolItemCollection)
                {
                    int left = toolItem.TargetAtom.BoundingBox.X + toolItem.AtomOffset.X;
                    int top = toolItem.TargetAtom.BoundingBox.Y + toolItem.AtomOffset.Y;

                    if (left < offsetPoint.X)
                        offsetPoint.X = left;
                    if (top < offsetPoint.Y)
                        offsetPoint.Y = top;
                }
            }

            // spacing between objects can be set up by "AtomOffset" - currently not modified by the user.
            foreach (ToolItem toolItem in _toolItemCollection)
            {
                Rectangle rect = toolItem.TargetAtom.BoundingBox;
                rect.X = startPoint.X + toolItem.AtomOffset.X - offsetPoint.X;
                rect.Y = startPoint.Y + toolItem.AtomOffset.Y - offsetPoint.Y;
                // The rectangle is snapped and sized to the grid in page coordinates, then
                // converted to the page's client coordinates after the page becomes the parent.
                _owner.SnapAndSizeToGrid(ref rect);

                toolItem.TargetAtom.Parent = _owner.Owner.MainWindow.CurrentPage;
                rect.Location = _owner.Owner.MainWindow.CurrentPage.LocalToClient(rect.Location);
            
                toolItem.TargetAtom.BoundingBox = rect;
            }
            return true;
        }
        
        protected void DoSize(Point p)
        {
            if (_toolItemCollection == null || _toolItemCollection.Length == 0)
                return;

            // The pointer is snapped first, so resize offsets change in grid steps.
            _owner.SnapToGrid(ref p);

            Point ofs = new Point(p.X - _startPoint.X, p.Y - _startPoint.Y);

            bool shiftState = ((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & ShiftKeyMask) != 0;
            bool ctrlState = ((int)global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.ModifierKeys & ControlKeyMask) != 0;
            
            // Resizing is always from the south-east corner. The modifier flags are passed through
            // to ResizeCenteringItems.
            ResizeCenteringItems( _bins, _items, ofs, ResizeMode.ResizeSE, ctrlState, shiftState );
        }

        private void AtomAdded()
        {
            _owner.AtomAdded(_owner.CurrentTool);
        }
    }

    #endregion

    #region CMD_ClearContents

    /// <summary>
    /// Empties every selected container (AtomOpen), invalidating each and marking it dirty. Other
    /// selected atoms are skipped. Selection-change listeners are notified once after the loop.
    /// </summary>
    public class ClearContentsOp : Op
    {
        public override string Name
        {
            get { return "Clear Contents"; }
        }

        public ClearContentsOp(DesignMode owner)
            : base(owner)
        {
        }

        public override OpResult Execute()
        {
            if (_owner == null)
                return OpResult.Cancel;
            foreach (DesignSelection selection in _owner.SelectionList)
            {
                if (selection.Atom is AtomOpen)
                {
                    AtomOpen groupObj = (AtomOpen)selection.Atom;
                    groupObj.RemoveChildren(true);
                    groupObj.Invalidate();
                    _owner.MakeDirty(groupObj);
                }
            }
            _owner.SelectionChangeNotify();
            return OpResult.Do;
        }
    }

    #endregion
}
