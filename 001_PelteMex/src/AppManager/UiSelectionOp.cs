using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input.Menus;
using AtlasCore.Base.RubiconRefactorInterfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Web;

namespace PelteMex.AppManager;

/// <summary>
/// Tool op for selecting, hovering, moving, resizing and nudging objects in the page designer.
/// Marquee selection comes from UiMarqueeOp.
/// </summary>
public class UiSelectionOp : UiMarqueeOp
{
    /// <summary>
    /// Pixels the pointer must travel on either axis after a press before a move or resize op
    /// starts. Smaller jitter stays a click.
    /// </summary>
    private const int MinMoveDelta = 3;

    // The AtomRendererTypes that this op is allowed to select: atoms that can be placed by
    // themselves, so neither the page nor a button's own symbol.
    private const Capability HitTestCaps = Capability.Movable
        | Capability.HitTestAllowLocked
        ;

    #region Enums
    /// <summary>
    /// Set by SetCursor from what lies under the pointer. OnMouseDown and OnMouseMove then act on
    /// it, so the cursor and the action always agree.
    /// </summary>
    protected enum SelectionType
    {
        None,
        Move,
        Resize,
        EditInPlace,
        AddSelection
    }
    #endregion

    #region fields

    /// <summary>
    /// Reset to None by every SetCursor call before it is worked out again.
    /// </summary>
    private SelectionType _selectionType = SelectionType.None;

    private ResizeMode _resizeMode = ResizeMode.ResizeNone;

    /// <summary>
    /// Atom under the pointer, or the one last hit. It can be null when nothing is hit.
    /// </summary>
    protected Atom.Atom _curAtom;
    private readonly DesignSelection _hoverFrame;
    /// <summary>
    /// Either a frame taken from the selection list or _hoverFrame, so the two can be the same
    /// object.
    /// </summary>
    private DesignSelection _curSelFrame;

    protected Point _curPoint;

    /// <summary>
    /// Button that started the current press. None means no press is in progress, and a second
    /// button pressed during a press is ignored.
    /// </summary>
    private MouseButtons _clickButton = MouseButtons.None;
    private Point _clickPoint;
    /// <summary>
    /// True between a press on a movable atom and either the release or the start of a move or
    /// resize.
    /// </summary>
    private bool _pendingMove;

    private readonly bool _dynamic;
    /// <summary>
    /// True once a nudge series has set an undo point. FinishNudge must close it before any other
    /// edit, so arrow-key moves form one undo step.
    /// </summary>
    private bool _didNudge;

    /// <summary>
    /// Cached Control-key state. Only a change triggers a cursor refresh.
    /// </summary>
    protected bool _shiftState;
    #endregion

    public UiSelectionOp(DesignMode owner, bool dynamic, Atom.Atom curAtom = null) : base(owner)
    {
        _curAtom = curAtom;
        _hoverFrame = new DesignSelection(SelectionFrameStyle.Ghost, null);
        _dynamic = dynamic;
        _didNudge = false;
        // An initial atom gets its hover frame, as one the pointer moves onto would.
        if (curAtom is not null)
            SetHoverRect(curAtom);
    }

    #region Op overrides
    public override string Name => "Select Objects";

    AtomCursor SelectionCursor => _dynamic ? AtomCursors.DynamicSel : AtomCursors.Default;

    #endregion

    #region misc

    // The the list of capabilities we should use to do hit testing while in a
    // marquee selection

    private Capability GetCurrentHitTestCaps(MouseEventArgs e)
    {
        // A left-button marquee leaves out locked atoms. A right-button marquee and plain hover
        // hits include them.
        if (_inMarquee)
        {
            return e.Button == MouseButtons.Right ? HitTestCaps : HitTestCaps & ~Capability.HitTestAllowLocked;
        }
        else
        {
            return HitTestCaps;
        }
    }

    public override void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
    {
        if (child is null)
            return;

        // Keep the hover and selection frames aligned with an atom that moved or resized outside
        // this op.
        _hoverFrame?.Update(child.MainWindow);
        _curSelFrame?.Update(child.MainWindow);
    }

    #endregion


    #region mouse/keyboard stuff

    public override OpResult OnMouseDown(MouseEventArgs e, ref IOp newOp)
    {
        // Abort on multiple buttons
        if (_clickButton != MouseButtons.None)
        {
            return OpResult.None;
        }

        _clickButton = e.Button;

        // just handle the selection and return
        if (!_dynamic)
        {
            // In non-dynamic mode, a press starts a marquee when nothing is under the pointer,
            // when the atom is unselected, or when the press is inside a selected container's
            // inner area. This lets you drag-select inside a container.
            if(_curAtom is null || !_curAtom.Selected || _curAtom.IsContainer && _curSelFrame is not null && _curSelFrame.ContainsInner(_owner.PageToScreen(e.Location)))
            {
                base.OnMouseDown(e, ref newOp);
            }
            else if (_curAtom is not null && _curAtom.Selected)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Left press on a selected atom raises it to the front of the selection order.
                    _owner.SelectionPromote(_curAtom, true);
                }
                if (e.Button == MouseButtons.Left && _selectionType == SelectionType.EditInPlace)
                {
                    if ((newOp = _owner.MakeEditInPlaceOp(_curAtom, e.Location, _dynamic)) != null)
                    {
                        FinishNudge();

                        // return Commit because we don't select the atom in NonDynamic mode
                        // Note that Commit here means that I'm not supposed to 
                        // adjust my selection at all, and should just allow the newOp to proceed
                        return OpResult.Commit;
                    }
                }
                else if (_selectionType == SelectionType.Move || _selectionType == SelectionType.Resize)
                {
                    // Remember where the press happened. OnMouseMove measures the MinMoveDelta
                    // threshold from this point.
                    _clickPoint = e.Location;
                    if (_curAtom.HasCapability(Capability.Movable))
                    {
                        _pendingMove = true;
                    }
                }
            }

            return OpResult.None;
        }

        // we're dynamic mode, so handle all cases here

        bool ctrlState = ShiftState();

        // Nothing is selected
        //
        if (_selectionType == SelectionType.None)
        {
            // We didn't click on anything
            if (_curAtom is null)
            {
                // A plain click on empty space clears the selection. A Control click keeps it and
                // still starts a marquee.
                if (!ctrlState)
                {
                    FinishNudge();
                    _owner.SelectionsRemoveAll(true);
                }
            }
            // A control is clicked, click in control
            else
            {
                if (ctrlState)
                {
                    FinishNudge();
                    _owner.SelectionToggle(_curAtom, true);
                }
                else if (!_curAtom.Selected && !_curAtom.IsContainer)
                {
                    FinishNudge();
                    _owner.SelectionAdd(_curAtom);
                }
                else
                {
                    base.OnMouseDown(e, ref newOp);
                }

                return OpResult.None;
            }

            base.OnMouseDown(e, ref newOp);
        }
        // Something is already selected
        else
        {
            if (_curAtom is not null)
            {
                DrawHoverRect(false);

                // Control was held when SetCursor ran, so this press only toggles the atom and
                // ends the op.
                if (_selectionType == SelectionType.AddSelection)
                {
                    FinishNudge();
                    _owner.SelectionToggle(_curAtom, true);
                    return OpResult.Done;
                }
                if (e.Button == MouseButtons.Left && _selectionType == SelectionType.EditInPlace)
                {
                    if ((newOp = _owner.MakeEditInPlaceOp(_curAtom, e.Location, _dynamic)) != null)
                    {
                        FinishNudge();
                        return OpResult.Commit;
                    }
                }

                // An unselected atom is added before the move is armed, so a press and drag moves
                // it straight away.
                if (!_curAtom.Selected)
                {
                    // new unselected item
                    FinishNudge();
                    _owner.SelectionAdd(_curAtom);
                }
                else
                {
                    // already selected item; just raise it to the front (selection is now in a new z-based order)
                    if (e.Button == MouseButtons.Left)
                    {
                        _owner.SelectionPromote(_curAtom, true);
                    }
                }
                _clickPoint = e.Location;
                if (_curAtom.HasCapability(Capability.Movable))
                {
                    _pendingMove = true;
                }
            }
        }
        return OpResult.None;
    }


    public override OpResult OnMouseMove(MouseEventArgs e, ref IOp newOp)
    {
        Point screenPoint = _owner.PageToScreen(e.Location);
        _curPoint = screenPoint;

        if (_inMarquee)
        {
            base.OnMouseMove(e, ref newOp);
        }
        else if (_pendingMove)
        {
            // Example: with MinMoveDelta 3, a 3-pixel drift keeps the click, and a 4-pixel move on
            // either axis starts the op.
            if (Math.Abs(e.X - _clickPoint.X) > MinMoveDelta || Math.Abs(e.Y - _clickPoint.Y) > MinMoveDelta)
            {
                if (_selectionType == SelectionType.Move)
                {
                    if (!_dynamic)
                    {
                        _owner.CursorSet(AtomCursors.SizeAll);
                    }

                    // move
                    newOp = new UiMoveOp(_owner, _clickPoint, _owner.SelectionList, e.Button == MouseButtons.Right || KeyState.ModifierKeys.HasFlag(Keys.Alt));
                }
                else if (_selectionType == SelectionType.Resize)
                {
                    // Resize
                    newOp = new UiResizeOp(_owner, _resizeMode, e.Location, _curAtom);
                }
                else
                {
                    return OpResult.None;
                }

                // Close any open nudge undo step before the new op makes its own edits.
                FinishNudge();
                return OpResult.Commit;
            }
        }
        else
        {
            Atom.Atom atom = null;
            ResizeMode resizeMode = ResizeMode.ResizeNone;

            DesignSelection mouseOverSelection = _owner.SelectionList.HitTest(screenPoint, ref resizeMode);
            if(mouseOverSelection != null)
            {
                // Inside a selected container's inner area the pointer targets its children, not
                // the container frame.
                if(mouseOverSelection.Atom.IsContainer && mouseOverSelection.ContainsInner(screenPoint))
                {
                    mouseOverSelection = null;
                }
                else if ((mouseOverSelection.Atom.Capabilities & GetCurrentHitTestCaps(e)) != 0)
                {
                    atom = mouseOverSelection.Atom;
                }
            }

            
            if (atom is null)
            {
                atom = _owner.HitTest(screenPoint, GetCurrentHitTestCaps(e));

                // Special case - when we're hitting a marquee selection, don't count
                // mouse-click it right away.  Place it as the current item
                if (_curAtom is not null && _dynamic)
                {
                    // In dynamic mode, pointing at empty space or at an atom outside _curAtom,
                    // while still inside _curAtom's frame, keeps _curAtom current.
                    if (atom is null || (atom is not null && !atom.IsDescendantOf(_curAtom)))
                    {
                        if (_curSelFrame.Contains(screenPoint))
                        {
                            atom = _curAtom;
                        }
                    }
                }
            }

            // Only a change of hovered atom redraws the hover and swaps frames, which avoids a
            // command on every mouse move.
            if (!ReferenceEquals(_curAtom, atom))
            {
                DrawHoverRect(false);

                _curAtom = atom;
                if (_curAtom is not null)
                {
                    if (mouseOverSelection is not null)
                    {
                        _curSelFrame = mouseOverSelection;
                    }
                    else
                    {
                        SetHoverRect(_curAtom);
                    }
                    DrawHoverRect(false);
                }
                    
            }

            // Set the cursor
            SetCursor(_curAtom, screenPoint);
        }

        return OpResult.None;
    }

    public override OpResult OnMouseUp(MouseEventArgs e, ref IOp newOp)
    {
        Point screenPoint = _owner.PageToScreen(e.Location);
        bool addState = ShiftState();

        // If we put the mouse down on something then we should
        // have a sense of where it was.  However, it can happen that
        // the mouse isn't active when we don't get mouse down events
        // Check for that here and turn the state into something reasonable
        if ((_clickButton == MouseButtons.None) && (_curAtom is not null) && !_curAtom.Selected && !_inMarquee)
        {
            FinishNudge();
            _curSelFrame = _owner.SelectionAdd(_curAtom, addState);
        }
        else if (e.Button != _clickButton)
        {
            return OpResult.None;
        }

        _clickButton = MouseButtons.None;

        // if were in marquee, select the item in that marquee
        if (_inMarquee)
        {
            bool bAdd = false;
            // A marquee with zero size is treated as a click at the anchor, not as an empty
            // rectangle selection.
            if ((screenPoint.X != _marqueeAnchor.X) || (screenPoint.Y != _marqueeAnchor.Y))
            {
                FinishNudge();
                bAdd = _owner.SelectionAdd(_marqueeRect, GetCurrentHitTestCaps(e), addState);
            }
            else  //marquee length is zero, so treat it as just a click and do a hittest
            {
                // In dynamic mode, a bare click only selects containers here, because other atoms
                // were already selected on press.
                if (!_dynamic || _curAtom is not null && _curAtom.IsContainer) //only add from a click if it's non-dynamic or if the atom is a container
                {
                    if (_curAtom is not null)
                    {
                        FinishNudge();
                        Atom.Atom atom = _curAtom;
                        if (atom is not null)
                        {
                            _curSelFrame = _owner.SelectionAdd(atom, addState);
                        }
                        if (e.Button == MouseButtons.Right)
                        {
                            ObjectMenu(e);
                        }
                    }
                    else //we aren't hitting anything at all, so turn off the selections
                    {
                        FinishNudge();
                        _owner.SelectionsRemoveAll(true);
                    }
                }
            }

            // we may add or update the selection here
            _owner.SetStatusTextForSelection();

            DoneMarquee();

            // We need to see if the mouse is hovering over the marquee that we just
            // created
            SetCursor(_curAtom, _curPoint);

            if (bAdd)
            {
                FinishNudge();
                return OpResult.Done;
            }

            return OpResult.None;
        }
        // Check to see if we clicked on a selected item
        if (!_dynamic && _curAtom is not null && _curAtom.Selected && _curSelFrame is not null && _curSelFrame.ContainsInner(screenPoint))
        {

            if (addState)
            {
                FinishNudge();
                _owner.SelectionRemove(_curAtom, true);
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Briefly deselect so the hit test skips this atom and finds the next one down,
                // then restore it whichever atom is hit.
                _curAtom.Selected = false;
                Atom.Atom curLower = _owner.HitTest(screenPoint, GetCurrentHitTestCaps(e));
                _curAtom.Selected = true;
                if (!ReferenceEquals(curLower, _curAtom))
                {
                    FinishNudge();
                    _curAtom = curLower;
                    if (_curAtom is not null)
                    {
                        _curSelFrame = _owner.SelectionAdd(_curAtom);
                    }
                }
            }
        }

        // The cursor is refreshed after every release, because the selection may have changed.
        SetCursor(_curAtom, _curPoint);

        _pendingMove = false;

        if (e.Button == MouseButtons.Right)
        {
            ObjectMenu(e);
            return OpResult.None;
        }

        return OpResult.None;
    }

    public override OpResult OnMouseDoubleClick(MouseEventArgs e, ref IOp newOp)
    {
        if ( _curAtom is not null  )
        {
            _owner.EditAtom(_curAtom);
        }
        return OpResult.None;
    }

    public override OpResult OnKeyDown(KeyEventArgs e, ref IOp newOp)
    {
        // Control-arrow moves by the designer grid size. A plain arrow moves 1 pixel.
        int nudge = ShiftState() ? _owner.DesignMngr.GridSize : 1;
        if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
        {
            newOp = new DeleteOp(_owner);
            FinishNudge();
            return OpResult.Commit;
        }
        else if(e.KeyCode == Keys.Up)
        {
            return Nudge(0, -nudge);
        }
        else if (e.KeyCode == Keys.Down)
        {
            return Nudge(0, nudge);
        }
        else if (e.KeyCode == Keys.Left)
        {
            return Nudge(-nudge, 0);
        }
        else if (e.KeyCode == Keys.Right)
        {
            return Nudge(nudge, 0);
        }

        return base.OnKeyDown(e, ref newOp);
    }

    public override OpResult OnKeyUp(KeyEventArgs e, ref IOp newOp)
    {
        // Called only to refresh the cursor when Control is released.
        ShiftState();

        return base.OnKeyUp(e, ref newOp);
    }
    #endregion

    public override OpResult OnSysButtonDown(SysButton eBtn, ref IOp newOp)
    {
        switch(eBtn)
        {
        case SysButton.Copy:
            newOp = new CopyOp(_owner);
            break;
        case SysButton.Cut:
            newOp = new CutOp(_owner);
            break;
        case SysButton.Paste:
            newOp = new PasteOp(_owner, null);
            break;
        default:
            return OpResult.None;
        }

        FinishNudge();
        return OpResult.Commit;
    }

    /// <summary>
    /// Despite its name, this reports the Control key. It refreshes the cursor only when the state
    /// changes.
    /// </summary>
    protected bool ShiftState()
    {
        bool shift = KeyState.ModifierKeys.HasFlag(Keys.Control);
        if (shift != _shiftState)
        {
            _shiftState = shift;    // Avoid doing the "setcursor" unless necessary
            SetCursor(_curAtom, _curPoint);
        }
        return shift;
    }

    // Move the selected stuff 
    protected OpResult Nudge(int x, int y)
    {
        // Only the first nudge of a series sets an undo point. Later nudges change the same step
        // until FinishNudge updates it.
        if (!_didNudge)
        {
            _owner.SetUndoPoint("Nudge", null);
            _didNudge = true;
        }
        for (int i = 0; i < _owner.SelectionList.Count; i++)
        {
            Atom.Atom atom = _owner.SelectionList[i].Atom;
            // Atoms that are not Movable stay in place, while the rest of the selection moves.
            if (atom.HasCapability(Capability.Movable))
            {
                Rectangle bb = atom.BoundingBox;
                bb.X += x;
                bb.Y += y;
                bb.Location = Point.Round(bb.Location);

                // Atoms with a parent are clamped to the parent's client area. Atoms without a
                // parent are not clamped.
                if (atom.Parent != null)
                    Atom.Atom.ValidateBoundingBox(ref bb, atom.Parent.ClientRect);

                atom.BoundingBox = bb;
                _owner.MakeDirty(atom);
            }
        }
        _owner.SelectionsUpdate();
        _owner.SetCoordinateText(null);

        return OpResult.None;
    }
    protected void FinishNudge()
    {
        if (_didNudge)
        {
            _owner.UpdateUndoPoint();
            _didNudge = false;
        }
    }

    public override void Cancel(OpCancelReason reason)
    {
        FinishNudge();

        base.Cancel(reason);
    }

    #region draw support
    protected void DrawHoverRect(bool bDraw)
    {
        // Selected atoms, containers and a marquee in progress show no hover frame. Their frames
        // are drawn elsewhere or must not be drawn.
        if (_inMarquee || _curAtom is null || _curAtom.Selected || _curAtom.IsContainer)
        {
            _owner.AtomCommander.SendCommandAsync(new SetHoverAtomCommand(null, SelectionFrameStyle.None));
        }  
        else
        {
            var style = _dynamic && _curAtom.HasCapability(Capability.Dynamic) 
                ? SelectionFrameStyle.GhostResize : SelectionFrameStyle.Ghost;

            _owner.AtomCommander.SendCommandAsync(new SetHoverAtomCommand(_curAtom.UniqueId, style));
        }
    }
    protected void SetHoverRect(Atom.Atom atom)
    {
        var style = _dynamic && atom.HasCapability(Capability.Dynamic) 
            ? SelectionFrameStyle.GhostResize : SelectionFrameStyle.Ghost;

        // Container frames are set up with the container flag so their inner area can be told
        // apart from the border.
        _hoverFrame.Set(style, atom, _curAtom.IsContainer);
        _curSelFrame = _hoverFrame;
    }
    #endregion


    [SuppressMessage("Major Code Smell", "S1121:Assignments should not be made from within sub-expressions", Justification = "<pending>")]
    protected void SetCursor(Atom.Atom atom, Point point)
    {
        // Rebuilds the cursor, selection type and resize mode from the atom and point. The loop
        // body runs at most once, using break as an early exit.
        AtomCursor curCur = SelectionCursor;

        // This means that there's nothing in this location
        // that has the ability to be clicked
        _selectionType = SelectionType.None;
        _resizeMode = ResizeMode.ResizeNone;

        Atom.Atom hitAtom = atom;

        // Loop because it is possible that there IS no suitable
        // selection at all, in which case we don't want to change the cursor.
        // hence this "while" loop

        while (atom is not null)
        {
            // If the atom is locked, it gets special treatment
            if (atom.Locked)
            {
                // Locked atoms show the lock cursor and leave the selection type None, so they
                // cannot be moved, resized or edited.
                _owner.CursorSet(AtomCursors.Lock);
                return;
            }

            // The shift state is special - it means that we are going to be
            // adding one of the selection thingies to the selection
            else if (_shiftState)
            {
                hitAtom = null;
                _selectionType = SelectionType.AddSelection;
                curCur = AtomCursors.Hand;
            }

            // Check the basics - anything that could be moved can be selected
            // Containers can't, though.
            else if (((_dynamic || atom.Selected) && atom.HasCapability(Capability.Movable))
                 || atom.IsContainer
                 || !_dynamic)
            {
                // Selection step one - see if there's something selected
                if (_dynamic || atom.Selected)
                {
                    ResizeMode resizeMode = ResizeMode.ResizeNone;
                    // The point falls outside the frame, so the cursor and the None state are left
                    // unchanged.
                    if (!_curSelFrame.HitTest(point, ref resizeMode))
                    {
                        return;
                    }

                    // This is if the mouse doesn't happen to be over one
                    // of the resize buttons

                    if (resizeMode == ResizeMode.ResizeNone)
                    {
                        // if it's a container we don't let it be 
                        // moved, just because the cursor was on top
                        if (!atom.IsContainer || !_curSelFrame.ContainsInner(point))
                        {
                            curCur = AtomCursors.SizeAll;
                            _selectionType = SelectionType.Move;
                        }
                    }
                    else // This is if it's one of the resize buttons
                    {
                        // On a resize handle, edit-in-place checking is skipped.
                        hitAtom = null;
                        _selectionType = SelectionType.Resize;
                        _resizeMode = resizeMode;
                        if (resizeMode == ResizeMode.ResizeN || resizeMode == ResizeMode.ResizeS)
                        {
                            curCur = AtomCursors.SizeNS;
                        }
                        else if (resizeMode == ResizeMode.ResizeW || resizeMode == ResizeMode.ResizeE)
                        {
                            curCur = AtomCursors.SizeWE;
                        }
                        else if (resizeMode == ResizeMode.ResizeNW || resizeMode == ResizeMode.ResizeSE)
                        {
                            curCur = AtomCursors.SizeNWSE;
                        }
                        else if (resizeMode == ResizeMode.ResizeNE || resizeMode == ResizeMode.ResizeSW)
                        {
                            curCur = AtomCursors.SizeNESW;
                        }
                    }
                }
                else if (!_dynamic)
                {
                    hitAtom = null;
                }
            }

            // check the renderer type and see if it might be editable
            if (hitAtom is not null &&
                (hitAtom.HasCapability(Capability.Editable)))
            {
                bool bHitCR = false;
                AtomCursor textCurCur = AtomCursors.IBeam;
                Point hitPoint = point;
                Atom.Atom.MapPoint(null, false, hitAtom, false, ref hitPoint);
                hitAtom.ClientCursor(hitPoint, true, ref textCurCur, ref bHitCR);
                if (bHitCR)
                {
                    _selectionType = SelectionType.EditInPlace;
                    curCur = textCurCur;
                }
            }

            break;
        }
        _owner.CursorSet(curCur);
    }

    private void ObjectMenu(MouseEventArgs e)
    {
        PopupMenu menu = new PopupMenu();
        _owner.SelectionMenu(menu);

        // Get the mouse position and translate it to screen
        // coordinates
        Point mousePos = _owner.PageToScreen(e.Location);

        _owner.PopupMenuService.ShowPopupMenu(menu, (AtomPoint)mousePos);
    }

}
