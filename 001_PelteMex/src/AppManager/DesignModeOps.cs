using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Commands;
using MouseEventArgs = PelteMex.AtlasCore.Base.Input.MouseEventArgs;
using KeyEventArgs = PelteMex.AtlasCore.Base.Input.KeyEventArgs;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.AtlasCore.AppManager.Ops;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.CoordinateConversion;
namespace PelteMex.AppManager
{
    using Atom = PelteMex.Atom.Atom;

    #region MoveItem classes

    public class MoveItem
    {
        protected PelteMex.Atom.Atom _atom;
        protected AtomOpen _origParent;
        protected bool _origParentLocked;
        protected AtomInsertPos _origPos;
        protected Rectangle _origBoundingBox;
        protected AtomOpen _curParent;
        protected bool _curParentAllowPlaceholder;
        protected RectangleF _curPageScreenRect;
        protected PointF _testPoint;
        protected ApplicationMode _mode;
        protected PlaceholderAtom _placeholder;
        protected AtomInsertPos _curPlaceholderPos;
        protected AppModeHandler _modeHandler;

        public static bool InvalidateOnMove = false;

        public PointF DragOffset { get; }

        public Atom Atom { get { return _atom; } }
        public AtomOpen OrigParent
        {
            get { return _origParent; }
            set { _origParent = value; }
        }
        public AtomOpen CurParent { get { return _curParent; } }
        public RectangleF CurPageScreenRect { get { return _curPageScreenRect; } }
        public PointF TestPoint { get { return _testPoint; } }

        public MoveItem(Atom atom, AtomOpen origParent, PointF dragPos, ApplicationMode mode, bool isCopy, bool inEligibleParent, AppModeHandler modeHandler)
        {
            _atom = atom;
            _mode = mode;
            _modeHandler = modeHandler;
            _testPoint = Point.Empty;

            _origParent = origParent;
            _origPos = _origParent != null ? _origParent.GetInsertPos(atom) : new AtomInsertPos();
            _curPageScreenRect = CoordinateConverter.ScreenRectF(atom);
            _origBoundingBox = atom.BoundingBox;
            _curParent = inEligibleParent ? _origParent : null;
            DragOffset = new PointF(dragPos.X - _curPageScreenRect.X, dragPos.Y - _curPageScreenRect.Y);
            (_modeHandler as DesignMode)?.SetLabelTextSelection(false);
            (_modeHandler as DesignMode)?.SetLabelTextSelection(true);

            // Check for suspend layout.  Don't call it if we have a placeholder because
            // then we're going to call Invalidate anyway after the drag is complete.
            _curParentAllowPlaceholder = ShouldShowPlaceholder(_origParent);
            if (!_curParentAllowPlaceholder && ShouldSuspendLayout(_origParent))
            {
                _origParent.LayoutEnabled = false;
                _origParentLocked = true;
            }

            if (_curParentAllowPlaceholder)
            {
                SetPlaceholder(_origParent, _origPos);
            }
            else
            {
                _curPlaceholderPos = _origPos;
            }
            if (!isCopy)
            {
                // Ignore us in layout calcs
                _atom.IgnoreInLayout = true;
                (_atom.Parent)?.Invalidate();
            }
            _atom.IsAtomDragging = true;
        }

        public void Invalidate()
        {
            _atom?.MainWindow.Invalidate(Rectangle.Round(_curPageScreenRect));
        }

        public Atom HitTestForMoveParent(Point p, bool pointIsCenter)
        {
            int x = (int)(p.X - DragOffset.X);
            int y = (int)(p.Y - DragOffset.Y);

            // Temporarily relocate our page screen rect so we can use our normal
            // screen bounds validation. 
            Rectangle testRect = Rectangle.Round(_curPageScreenRect);
            testRect.X = x;
            testRect.Y = y;
            Atom.ValidateBoundingBox(ref testRect, _atom.MainWindow.CurrentPage.ScreenRect);
            x = testRect.X;
            y = testRect.Y;

            // If we didn't move don't do anything
            if (_curPageScreenRect.X == x && _curPageScreenRect.Y == y)
            {
                return null;
            }

            if (pointIsCenter)
            {
                _testPoint = p;
            }
            else
            {
                _testPoint = Point.Round(new PointF(
                    x + _curPageScreenRect.Width / 2, y + _curPageScreenRect.Height / 2));
            }
            return HitTestForParent(_atom.MainWindow, _testPoint, _atom, null) as AtomOpen;
        }

        // Function to dynamically update the position of this move during a move
        // Returns true if our screen rect was modified
        public virtual bool Move(PointF p, bool pointIsCenter, Atom.AtomCallbackDelegate eligibleParent)
        {
            // Adjust movement to new position
            float newMoveX = p.X - DragOffset.X;
            float newMoveY = p.Y - DragOffset.Y;

            // Update just to allow us to test moving all the way on the page.
            RectangleF testRect = _curPageScreenRect;
            testRect.X = newMoveX;
            testRect.Y = newMoveY;
            Atom.ValidateBoundingBox(ref testRect, _atom.MainWindow.CurrentPage.ScreenRect);
            newMoveX = testRect.X;
            newMoveY = testRect.Y;

            // If we didn't move don't do anything
            if (_curPageScreenRect.X == newMoveX && _curPageScreenRect.Y == newMoveY)
            {
                return false;
            }

            // Test point is used to determine highlights.
            if (pointIsCenter)
            {
                _testPoint = p;
            }
            else
            {
                _testPoint = new PointF(
                    newMoveX + _curPageScreenRect.Width / 2, newMoveY + _curPageScreenRect.Height / 2);
            }
            AtomOpen newParent = HitTestForParent(_atom.MainWindow, _testPoint, _atom, eligibleParent) as AtomOpen;
            if (InvalidateOnMove)
            {
                // Must call Invalidate before we modify the screen rect
                Invalidate();
            }

            _curPageScreenRect.X = newMoveX;
            _curPageScreenRect.Y = newMoveY;

            // If we changed parents, inform old and new parents
            if (newParent != _curParent)
            {
                LeaveParent(_curParent);
                if (_curParentAllowPlaceholder)
                {
                    SetPlaceholder(null, new AtomInsertPos());
                }
                _curParent = newParent;
                _curParentAllowPlaceholder = ShouldShowPlaceholder(_curParent);
                EnterParent(_curParent);
            }

            AtomInsertPos newPos = newParent != null ? newParent.GetInsertPos(_curPageScreenRect) : new AtomInsertPos();
            if (_curParentAllowPlaceholder)
            {
                SetPlaceholder(_curParent, newPos);
            }
            else
            {
                _curPlaceholderPos = newPos;
            }

            if (InvalidateOnMove)
            {
                Invalidate();
            }
            return true;
        }

        // End the move from a child/child drag and drop perspective
        // Returns true if the move was succesful
        public virtual bool EndMove(bool isCopy, bool isDynamic)
        {
            // Start from the last recorded insert position, which is the placeholder's slot when a
            // placeholder is shown and the last hit-tested position otherwise.
            AtomInsertPos pos = _curPlaceholderPos;

            if (_curParent == null)
            {
                CancelMove(isCopy);
                return false;
            }

            // In a grid layout (a keyboard) a negative X means no valid cell was found under the
            // drop point, so the drop is treated as a cancel.
            if (_curParent != null && _curParent.LayoutType == AtomLayoutType.Grid && pos.X < 0)
            {
                CancelMove(isCopy);
                return false;
            }

            // If we are eligible for autoarrange and were in the same parent as us,
            // always use our original p.Z so we don't screw up stuff like the keyboard
            if (_curParent == _origParent && _modeHandler.ModeType != ApplicationMode.Use && !_curParent.IsAutoArrange())
            {
                // Keeping the original Z when dropping back into a non-autoarrange parent leaves
                // sibling order as it was; a recomputed Z from the drop rectangle could reorder
                // the children.
                pos.Z = _origPos.Z;
            }

            // Clear must run before insertion: it removes the placeholder from the target's
            // children and clears IgnoreInLayout, so the Z used below counts only real children.
            Clear();

            Atom dropAtom;
            if (isCopy)
            {
                // A copy inserts a clone and the source atom stays where it was, so the original
                // parent is never emptied by a copy.
                dropAtom = (Atom)_atom.Clone();
                if (_mode == ApplicationMode.Design)
                {
                    // Only design mode renames the clone, so the copy does not keep the source
                    // atom's name.
                    dropAtom.ValidateName();
                }
                if (isDynamic)
                {
                    dropAtom.RemoveCapabilities(Capability.Saveable);
                    dropAtom.AddCapabilities(Capability.Dynamic);
                    dropAtom.DragType = MovableObjectType.Move;
                }
            }
            else
            {
                dropAtom = _atom;
            }

            if (!isCopy)
            {
                // Remove the child so dynamic layout doesn't check it while doing
                // the RemoveEmptySpace thing.
                if (_curParent == _origParent || _curParent == dropAtom.Parent)
                {
                    // IndexOf is taken before removal because the index is needed to shift the
                    // insert position below.
                    int index = _curParent.Children.IndexOf(dropAtom);
                    if (index >= 0)
                    {
                        _curParent.RemoveChild(dropAtom);
                        // Need to adjust for where we were removed
                        if (index < pos.Z && pos.Z != AtomOpen.LastZOrderInsertValue)
                        {
                            pos.Z--;
                        }
                    }
                }
            }

            Button button = _curParent as Button;
            // Only an exact SmartSym dropped onto a Button outside runtime goes through the symbol
            // placement op; subclasses of SmartSym take the plain insert path.
            if (_mode != ApplicationMode.Use && button != null && dropAtom.GetType() == typeof(SmartSym))
            {
                switch (button.ButtonType)
                {
                    case ButtonType.Standard:
                    case ButtonType.Group:
                        // 9687 - Dragging a symbol on top of a symbol button replaces the symbol instead
                        PelteMex.AtlasCore.AppManager.Ops.ButtonSymbolPlacementOp symbolPlacementOp
                            = new PelteMex.AtlasCore.AppManager.Ops.ButtonSymbolPlacementOp(
                                button, (SmartSym)dropAtom, _origParent);
                        // The op's result decides whether the symbol is inserted or the whole move
                        // is cancelled; Replace and AddTo both end in the same InsertAtPos call.
                        PelteMex.AtlasCore.AppManager.Ops.ButtonPlacementOpResult result = symbolPlacementOp.ExecuteOp();
                        switch (result)
                        {
                            case PelteMex.AtlasCore.AppManager.Ops.ButtonPlacementOpResult.Replace:
                                if (!_curParent.InsertAtPos(dropAtom, pos, _origParent))
                                {
                                    CancelMove(isCopy);
                                    return false;
                                }
                                break;
                            case PelteMex.AtlasCore.AppManager.Ops.ButtonPlacementOpResult.Canceled:
                                CancelMove(isCopy);
                                return false;
                            case PelteMex.AtlasCore.AppManager.Ops.ButtonPlacementOpResult.AddTo:
                                if (!_curParent.InsertAtPos(dropAtom, pos, _origParent))
                                {
                                    CancelMove(isCopy);
                                    return false;
                                }
                                break;
                        }
                        break;
                    default:
                        if (!_curParent.InsertAtPos(dropAtom, pos, _origParent))
                        {
                            CancelMove(isCopy);
                            return false;
                        }
                        break;
                }
            }
            else if (!_curParent.InsertAtPos(dropAtom, pos, _origParent))
            {
                CancelMove(isCopy);
                return false;
            }

            _curParent.Invalidate();

            // Do stuff to orig parent
            _atom = dropAtom;
            if (_origParent != null)
            {
                // Reenable layout and do a complete invalidate if we don't get genuinely removed
                if (_origParentLocked)
                {
                    // Layout was turned off only when this item locked it in the constructor, so
                    // it is turned back on only in that case.
                    _origParent.LayoutEnabled = true;
                }
                _origParent.Invalidate();
            }

            // Let the dropAtom know about the move
            dropAtom.AfterMove();

            // Call AfterResize if size was changed
            if (dropAtom.BoundingBox.Size != _origBoundingBox.Size)
            {
                dropAtom.AfterResize();
            }

            // Get rid of the placeholder
            if (_placeholder != null)
            {
                _placeholder.Parent = null;
                _placeholder.Dispose();
            }
            return true;
        }

        // Call to restore everything to the way it was before the move
        public virtual void CancelMove(bool isCopy)
        {
            Clear();
            // The screen rect is reset to the original bounding box so the final Invalidate
            // repaints the original place.
            _curPageScreenRect = _origBoundingBox;

            if (_origParent != null)
            {
                // In case the move sized us, reset the orig size
                Rectangle origBounds = _atom.BoundingBox;
                // A layout in a parent that was passed over during the drag may have resized the
                // atom, so the original size is put back before it is reinserted.
                if (_origBoundingBox.Width != origBounds.Width ||
                    _origBoundingBox.Height != origBounds.Height)
                {
                    origBounds.Width = _origBoundingBox.Width;
                    origBounds.Height = _origBoundingBox.Height;
                    _atom.BoundingBox = origBounds;
                }

                // This is part of HandleChildTransformChanged in AtomOpen... can't call this directly in atom since
                // we were sending in _curPageScreenRect.  For some reason this was failing on rotated buttons when 
                // the parent was the system root.  This explains why you don't see this issue when moving something
                // from the grid over to something else and then back.
                if (_atom.Parent != null && _atom.Parent != _origParent)
                {
                    _atom.Parent.Invalidate();
                }

                // Put us back where we belong
                _origParent.InsertAtPos(_atom, _origPos, _origParent);

                // Reenable layout and do a complete invalidate if we don't get genuinely removed
                if (_origParentLocked)
                {
                    _origParent.LayoutEnabled = true;
                }
                _origParent.Invalidate();
            }
            else
            {
                // With no original parent there is nowhere to go back to, so the atom is detached
                // and disposed. The caller must not use it after this.
                _atom.Parent = null;
                _atom.Dispose();
            }

            // Get rid of the placeholder
            if (_placeholder != null)
            {
                _placeholder.Parent = null;
                _placeholder.Dispose();
            }
        }

        protected virtual void Clear()
        {
            // A null parent removes the placeholder from whatever parent holds it.
            SetPlaceholder(null, new AtomInsertPos());
            _atom.IgnoreInLayout = false;
            _atom.IsAtomDragging = false;
            // We have to do this even if invalidateOnMove is false because the
            // actual parent doesn't know it's being dragged.
            Invalidate();
        }

        protected virtual void EnterParent(AtomOpen newParent) { }
        protected virtual void LeaveParent(AtomOpen oldParent) { }

        protected Atom HitTestForParent(Atom parent, PointF point, Atom dragAtom, Atom.AtomCallbackDelegate eligibleParent)
        {
            // Each item is hit-tested against its own main window, so a null window gives no
            // parent.
            if (parent == null)
            {
                return null;
            }

            // BUGID 4042. Needed to check if point seen by the tester was contained for two reasons.
            // 1. Tester stops on disabled atoms but AtomsAtPoint, which calls OnChooseChildAtPoint doesn't.
            // 2. We changed OnChooseManualChildAtPoint to check ContainsPoint instead of Contains so there was
            // a mismatch in hits (closed dynamic group... didn't draw hit rect but did change parents)
            return UiOp.HitTestForParent(
                parent,
                Point.Round(point),
                Capability.None,
                dragAtom,
                eligibleParent
            );
        }

        private bool ShouldSuspendLayout(AtomOpen parent)
        {
            if (parent != null)
            {
                // Only auto-arranged (row or column) and grid layouts reflow their siblings, so
                // only these are frozen while the atom is away.
                if (parent.IsAutoArrange() ||
                    parent.LayoutType == AtomLayoutType.Grid)
                {
                    return true;
                }
            }
            return false;
        }

        private bool ShouldShowPlaceholder(AtomOpen parent)
        {
            if (parent == null)
            {
                return false;
            }

            // We only need a placeholder if we are autoarrange
            if (!parent.IsAutoArrange())
            {
                return false;
            }

            // Show a placeholder if dynamic because dynamic removes atoms from 
            // layout, but not for computer assisted.
            // It should only show the placeholder if we
            // are dynamic dynamic, not using the remove empty space trick
            if (parent.IsOptionVisible(parent.DynamicInsert))
            {
                return true;
            }
            return false;
        }

        // Positions a placeholder to reserve space for us
        // Parent can be null if we just want to remove the placeholder
        private void SetPlaceholder(AtomOpen parent, AtomInsertPos pos)
        {
            // If the placeholder doesn't exist and no parent, everything is just fine
            if (parent == null && _placeholder == null)
            {
                return;
            }

            // The first call creates the placeholder and then inserts it into the given parent.
            if (_placeholder == null)
            {
                // Create the placeholder
                _placeholder = new PlaceholderAtom(_atom.MainWindow);
                _placeholder.GenerateUniqueId(false);
                _placeholder.BoundingBox = _atom.BoundingBox;
            }
            else if (parent == _placeholder.Parent)
            {
                // If we are just moving to new destination in the same parent
                // update it, the performance is a little better than removing/adding
                // And if the position is the same, don't do anything
                // At the same time, just update that value if the position is an 
                // append because that means the placeholder was in the middle of
                // the other children and needs to be replaced with an append.
                if (pos == _curPlaceholderPos ||
                    (pos.X == 100000 &&
                    _curPlaceholderPos.X != 100000))
                {
                    return;
                }
            }
            else
            {
                // We need to maintain the old size to show the place we are about to put the atom
                _placeholder.BoundingBox = _atom.BoundingBox;
            }

            if (parent == null)
            {
                // Remove the placeholder
                // Note - we still need to notify the place holder because it might have been in group
                _placeholder.Parent?.Invalidate();
                _placeholder.Parent = null;
            }
            else
            { 
                // Here we are going to pop it out of the layout or put in another parent
                // And it might be on the screen
                // Also disable the layout so it doesn't run a lot

                parent.LayoutEnabled = false;

                // Pull it out of the old parent (if any)
                if (parent == _placeholder.Parent)
                {
                    _placeholder.Parent = null;
                }
                parent.InsertAtPos(_placeholder, pos, _origParent);
                parent.LayoutEnabled = true;
                parent.Invalidate();
            }
            _curPlaceholderPos = pos;
        }
    }

    // Allows a subclass to add more information to hit results
    public class MoveOpItem : MoveItem
    {
        /// <summary>
        /// Only the primary item sends move target commands, so listeners get one target per drag
        /// instead of one per selected atom.
        /// </summary>
        public bool IsPrimary { get; set; }
        private readonly DesignMode _owner;
        public MoveOpItem(Atom atom, AtomOpen origParent, PointF dragPos, bool isCopy, bool inEligibleParent,
            DesignMode owner)
            : base(atom, origParent, dragPos, ApplicationMode.Design, isCopy, inEligibleParent, owner)
        {
            _owner = owner;
        }

        public void OnChildTransformChanged(Atom child, AtomTransformType type)
        {
        }

        protected override void Clear()
        {
            base.Clear();
            SendMoveTargetUpdate(null);
        }
        protected override void EnterParent(AtomOpen newParent)
        {
            // Locked parents are never reported as a move target.
            if (newParent == null || newParent.Locked) { return; }

            SendMoveTargetUpdate(newParent);
        }
        protected override void LeaveParent(AtomOpen oldParent)
        {
            SendMoveTargetUpdate(null);
        }

        private void SendMoveTargetUpdate(AtomOpen newParent)
        {
            if (!IsPrimary) { return; }

            _owner.AtomCommander.SendCommandAsync(new SetMoveTargetCommand(newParent?.UniqueId));
        }
    }

    #endregion

    public class UiMoveOp : UiOp
    {
        // Have a minimum value delta for a move to have happened
        protected const int _minMoveDelta = 3;

        protected List<MoveOpItem> _items;
        protected bool _isCopy;

        public UiMoveOp(DesignMode owner, Point startPoint, List<DesignSelection> selections, bool isCopy)
            : base(owner)
        {
            // Store the information about the drag
            _isCopy = isCopy;
            _items = new List<MoveOpItem>();
            if (selections != null)
            {
                foreach (DesignSelection selection in selections)
                {
                    // Make sure the atom is movable
                    if (selection.Atom.HasCapability(Capability.Movable))
                    {
                        _items.Add(new MoveOpItem(selection.Atom, selection.Atom.Parent,
                            owner.PageToScreen(startPoint), _isCopy, true, _owner));
                    }
                }
            }
            _owner.SelectionsShow(false);
            _owner.SetCoordinateText(null);

            // Let everyone know a move is happening
            _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_items, AtomMoveState.Start, _isCopy, _isCopy));
        }

        public override string Name { get { return "Move"; } }

	    public override void OnChildTransformChanged(Atom child, AtomTransformType type)
		{
		    foreach (MoveOpItem item in _items)
		    {
                item.OnChildTransformChanged(child, type);
		    }
		}

		public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
		{
		    DoMove(e.Location);
		    return OpResult.Continue;
		}

		public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
		{
		    if (e.Button == MouseButtons.Right)
		    {
		        PopupMenu menu = new PopupMenu();
		        menu.Items.Add(new PopupMenuItem("Move Here", OnMenuMove, PopupMenuItemType.Normal));
		        menu.Items.Add(new PopupMenuItem("Copy Here", OnMenuCopy, PopupMenuItemType.Normal));
		        menu.Items.Add(new PopupMenuItem("Cancel", OnMenuCancel, PopupMenuItemType.Normal));
                _owner.PopupMenuService.ShowPopupMenu(menu, (AtomPoint)_owner.PageToScreen(e.Location));
		        return OpResult.Continue;
		    }
		    else
		    {
                DoDone();
                _owner.MakeSelectionsDirty();
                return OpResult.FinishedNoUndo;
            }
        }

        private void OnMenuMove()
        {
            // Choosing Move Here forces a move even when the drag began as a copy.
            _isCopy = false;
            DoDone();
            _owner.HandleOpResult(OpResult.FinishedNoUndo, null);
        }
        private void OnMenuCopy()
        {
            _isCopy = true;
            DoDone();
            _owner.HandleOpResult(OpResult.FinishedNoUndo, null);
        }
        private void OnMenuCancel()
        {
			this.Cancel(OpCancelReason.EscapePressed);
			_owner.HandleOpResult(OpResult.Cancelled, null);
        }

		public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
		{
			if(e.KeyCode == Keys.Escape)
			{
				Cancel(OpCancelReason.EscapePressed);

				// Cancel has already put every item back, so the result needs no undo.
				return OpResult.Cancelled;
			}

			return OpResult.Continue;
		}

		public override void Cancel(OpCancelReason reason)
		{
		    foreach (MoveOpItem item in _items)
		    {
                // Items are put back one by one before EndMove, so the end-move notification sees
                // the restored state.
                item.CancelMove(_isCopy);
            }
            EndMove();
		}

        private void EndMove()
        {
            _owner.SelectionsShow(true);
            _owner.SetCoordinateText(null);

            // Let everyone know a move has ended
            _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_items, AtomMoveState.EndMove, _isCopy, _isCopy));
        }

        // Finish up a move or copy
        private void DoDone()
        {
            // If we're copying, get rid of our old selections each time
            // We will add the new items back in at the end.
            if (_isCopy)
            {
                // A copy replaces the selection with the new clones, so the old selection is
                // cleared first.
                _owner.SelectionsRemoveAll(true);
            }

            // Actually do the work
            foreach (MoveOpItem item in _items)
            {
                item.EndMove(_isCopy, false);

                // If we are an orphan, get rid of us from the selection list
                if (item.Atom.Parent == null)
                {
                    _owner.SelectionRemove(item.Atom);
                }
                else if (_isCopy)
                {
                    // If we are copy, add us back to the new selection
                    // No notification here because we will notify after all the items have been added
                    _owner.SelectionAdd(item.Atom, true, false, false);
                }
            }

            // Do our notification now
            if (_isCopy)
            {
                _owner.SelectionChangeNotify();
            }
            else
            {
                _owner.SelectionsUpdate(true);
            }

            // Done messing with selections, now notify correctly
            EndMove();
        }

        private void DoMove(PointF p)
        {
            List<Rectangle> invalidRects = new List<Rectangle>(_items.Count);
            // Snapping uses the first item, and the others follow at their fixed offsets.
            _owner.SnapMoveToGrid(ref p, _items[0]);

            PointF screenP = _owner.PageToScreenF(p);
            for (int i = 0; i < _items.Count; i++)
            {
                MoveOpItem item = _items[i];
                // Only the first item tests with the pointer itself; the rest test with their own
                // centres.
                item.IsPrimary = (i == 0);

                // The eligibility callback reads every item's TestPoint. Items later in the list
                // still hold their test points from the previous DoMove call while the earlier
                // ones are being moved.
                item.Move(screenP, i == 0, (atom) =>
                {
                    // If we are a parent, but our parent would then have
                    // multiple dragatoms as children, don't let us change
                    // to that parent.  It will look confusing to the user.
                    AtomOpen parent = atom as AtomOpen;
                    if (parent != null)
                    {
                        // Make sure we don't choose the parent of ourself or any other items
                        for (int j = 0; j < _items.Count; j++)
                        {
                            // A dragged atom cannot become a parent of any item in the same drag.
                            if (parent == _items[j].Atom)
                            {
                                return false;
                            }
                        }

                        RectangleF hitRect = CoordinateConverter.ScreenRectF(parent);
                        int numNewHits = 0;
                        for (int j = 0; j < _items.Count; j++)
                        {
                            if (hitRect.Contains(_items[j].TestPoint) && parent.CanAddChild(_items[j].Atom))
                            {
                                numNewHits++;
                            }
                        }

                        // A fill-layout parent holds one child, so it is rejected when more than
                        // one dragged item would land in it.
                        if (numNewHits > 1 && parent.LayoutType == AtomLayoutType.Fill)
                        {
                            return false;
                        }
                    }
                    return true;
                });
                invalidRects.Add(Rectangle.Round(item.CurPageScreenRect));
            }
            _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_items, AtomMoveState.DoMove, _isCopy, _isCopy));

            // Update the coordinate text
            _owner.SetCoordinateTextDirect(invalidRects);
        }
    }

    // Base class containing basic ops for UiOps

    public abstract class Op : IOp
    {
        protected PelteMex.AppManager.DesignMode _owner;

        protected Op(DesignMode owner)
        {
            _owner = owner;
        }

        public virtual string Name
        {
            get { return ""; }
        }

        // This is the override for when we are not in UI mode
        public virtual OpResult Execute()
        {
            return OpResult.Cancelled;
        }
    }
}
