namespace PelteMex.AppManager
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using PelteMex.Atom;
  using Rubicon.Drawing.Commands;
  using DVAtlasCore = PelteMex.AtlasCore.Base;
  using AtomCore = global::AtlasCore.Base.RubiconRefactorInterfaces;
  using Drawing = System.Drawing;
  /// <summary>
  /// Implements the Scan Order segment.
  /// </summary>
  public class ScanOrderOp : UiOp
  {
    #region Member Variables
    /// <summary>
    /// Width for the overlay scan order indicator.
    /// </summary>
    protected const int _overlayWidth = 35;
    /// <summary>
    /// Height for the overlay scan order indicator.
    /// </summary>
    protected const int _overlayHeight = 20;
    /// <summary>
    /// MainWindow for the c3. Used for a number of helper functions for overlays
    /// </summary>
    protected PelteMex.Atom.MainWindow _mainWnd;
    /// <summary>
    /// State of the shift key for resizing big/small.
    /// </summary>
    protected bool _shiftState;
    /// <summary>
    /// State of the ctrl key for resizing big/small.
    /// </summary>
    protected bool _ctrlState;
    /// <summary>
    /// Used to draw a frame around the highlight group during op.
    /// </summary>
    protected DesignSelection _hotGroup;
    /// <summary>
    /// Used to draw a frame around the selected group during op.
    /// </summary>
    protected DesignSelection _activeGroup;
    /// <summary>
    /// Internal dirty flag for the op.
    /// </summary>
    protected bool _internalDirty;
    /// <summary>
    /// List of scanable atoms for a particular group.
    /// </summary>
    protected List<PelteMex.Atom.Atom> _scanableChildren;
    #endregion
    #region Properties
    /// <summary>
    /// Gets the Op name. Used for undo service (aka Scan Order).
    /// </summary>
    /// <value>Op Name.</value>
    public override string Name
    {
      get
      {
        return "Scan Order";
      }
    }
    /// <summary>
    /// Gets the active  group atom object for the op
    /// </summary>
    /// <value>atom object for the active group</value>
    protected AtomOpen ActiveGroupAtom
    {
      get
      {
        if (_activeGroup == null)
        {
          return null;
        }
        return _activeGroup.Atom as AtomOpen;
      }
    }
    /// <summary>
    /// Gets the hot group atom object for the op.
    /// </summary>
    /// <value>atom object for the hot group</value>
    protected AtomOpen HotGroupAtom
    {
      get
      {
        if (_hotGroup == null)
        {
          return null;
        }
        return _hotGroup.Atom as AtomOpen;
      }
    }
    #endregion
    /// <summary>
    /// Next scan position a click assigns; 1-based, it runs from 1 to the number of scannable
    /// children and wraps back to 1 after the last one is set.
    /// </summary>
    protected int _currentOrderIdx = 1;
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the ScanOrderOp.
    /// </summary>
    /// <param name="owner">Owner mode.</param>
    /// <param name="mainWnd">MainWindow for the C3.</param>
    public ScanOrderOp(DesignMode owner, MainWindow mainWnd)
      : base(owner)
    {
      _owner.SelectionsRemoveAll(true);
      _mainWnd = mainWnd;
      UpdateShiftState(false);
      // Set status bar text.
      _owner.SetStatusText("Click a group to set the scan order.  Right click for more options.", StatusTextType.Normal);

      // The top page is the starting active group, so its items show indicators before any click.
      SetActiveGroup(_mainWnd.TopPage);
      _owner.AtomCommander.SendCommandAsync(new ScanToolCommand(_scanableChildren, _activeGroup, _hotGroup, _overlayWidth, _overlayHeight));
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// Called whenever a child atom within the page is transformed.  Allows for updates of overlays, for example.
    /// </summary>
    /// <param name="child">Child atom that was transformed.</param>
    /// <param name="type">Type of transform.</param>
    public override void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type)
    {
      if (_hotGroup != null)
      {
        _hotGroup.Update(_mainWnd); // Updates group bounding rect.
      }

      if (_activeGroup != null)
      {
        _activeGroup.Update(_mainWnd); // Updates group bounding rect.
      }
    }

    /// <summary>
    /// Handles mouse move messages.
    /// </summary>
    /// <param name="e">Event parameters.</param>
    /// <param name="newOp">If mode changes, a pointer to the new OP.</param>
    /// <returns>Results of the operation.</returns>
    public override OpResult OnMouseMove(DVAtlasCore.Input.MouseEventArgs e, ref IOp newOp)
    {
      // Get position in screen space.
      Drawing.Point pt = _owner.PageToScreen(e.Location);

      // Check if over the hot overlay.
      if (OverlayHitTest(pt) != null)
      {
        _owner.CursorSet(AtomCore.AtomCursors.Hand);
        // Over an indicator, any hot frame is dropped so it does not compete with the active
        // group.
        if (_hotGroup != null)
        {
          _hotGroup.Invalidate(_mainWnd);
          _owner.AtomCommander.SendCommandAsync(new ScanToolCommand(_scanableChildren, _activeGroup, _hotGroup, _overlayWidth, _overlayHeight));
        }

        _hotGroup = null;
        return OpResult.Continue;
      }

      // Check if over a new group rect.
      _owner.CursorSet(AtomCore.AtomCursors.Default);

      // See if it matches the existing atom.
      Drawing.Point mousePoint = new Drawing.Point(pt.X, pt.Y);
      AtomOpen activeAtom = this.ActiveGroupAtom;
      AtomOpen hotAtom = this.HotGroupAtom;
      Atom groupAtom = _mainWnd.ScanGroupHitTest(mousePoint);

      // Same group as before: nothing to redraw or send.
      if (groupAtom == hotAtom)
      {
        return OpResult.Continue;
      }

      // The active group is never also shown as hot.
      if ((groupAtom == null) || (groupAtom == activeAtom))
      {
        if (_hotGroup != null)
        {
          _hotGroup.Invalidate(_mainWnd);
        }
        _hotGroup = null;
      }
      else
      {
        if (_hotGroup != null)
        {
          _hotGroup.Invalidate(_mainWnd);
        }

        _hotGroup = new DesignSelection(SelectionFrameStyle.Ghost, groupAtom);
        _hotGroup.Invalidate(_mainWnd);
      }

      _owner.AtomCommander.SendCommandAsync(new ScanToolCommand(_scanableChildren, _activeGroup, _hotGroup, _overlayWidth, _overlayHeight));
      return OpResult.Continue;
    }

    /// <summary>
    /// Handles mouse up messages.
    /// </summary>
    /// <param name="e">Event parameters.</param>
    /// <param name="newOp">If mode changes, a pointer to the new OP.</param>
    /// <returns>Results of the operation.</returns>
    public override OpResult OnMouseUp(DVAtlasCore.Input.MouseEventArgs e, ref IOp newOp)
    {
      // Get position in screen space.
      Drawing.Point pt = _owner.PageToScreen(e.Location);

      // A right click goes to the object menu only; it sets no order and changes no group.
      if (e.Button == DVAtlasCore.RubiconRefactorInterfaces.MouseButtons.Right)
      {
        ObjectMenu(e);
        return OpResult.Continue;
      }

      // Check if over the active, hot overlay.
      Atom atomOver = OverlayHitTest(pt);
      // A click on an item's indicator sets its order and keeps the active group unchanged.
      if (atomOver != null)
      {
        SetScanOrder(atomOver);
        _owner.AtomCommander.SendCommandAsync(new ScanToolCommand(_scanableChildren, _activeGroup, _hotGroup, _overlayWidth, _overlayHeight));
        return OpResult.Continue;
      }

      // Check if over a new active or clear.
      AtomOpen activeAtom = this.ActiveGroupAtom;
      AtomOpen hotAtom = this.HotGroupAtom;

      // A click outside any indicator changes the active group only if a different group is hot.
      if ((hotAtom == null) || (hotAtom == activeAtom))
      {
        return OpResult.Continue;
      }

      // Continuing!  Make the group active and remove the hot selection.
      SetActiveGroup(_hotGroup);
      // The clicked group is now active, so it no longer gets a hot frame.
      _hotGroup = null;
      _owner.AtomCommander.SendCommandAsync(new ScanToolCommand(_scanableChildren, _activeGroup, _hotGroup, _overlayWidth, _overlayHeight));
      return OpResult.Continue;
    }

    /// <summary>
    /// Handles key down messages.
    /// </summary>
    /// <param name="e">Event parameters.</param>
    /// <param name="newOp">If mode changes, a pointer to the new OP.</param>
    /// <returns>Results of the command.</returns>
    public override OpResult OnKeyDown(DVAtlasCore.Input.KeyEventArgs e, ref IOp newOp)
    {
      // Enter ends the tool the same way as Escape.
      if ((e.KeyCode == DVAtlasCore.RubiconRefactorInterfaces.Keys.Escape) || (e.KeyCode == DVAtlasCore.RubiconRefactorInterfaces.Keys.Enter))
      {
        Cancel(OpCancelReason.EscapePressed);
        _owner.AtomCommander.SendCommandAsync(new ScanToolCommand());
        return OpResult.Done;
      }
      UpdateShiftState(true);
      return OpResult.Continue;
    }

    /// <summary>
    /// Handles key up messages.
    /// </summary>
    /// <param name="e">Event parameters.</param>
    /// <param name="newOp">If mode changes, a pointer to the new OP.</param>
    /// <returns>Results of the command.</returns>
    public override OpResult OnKeyUp(DVAtlasCore.Input.KeyEventArgs e, ref IOp newOp)
    {
      UpdateShiftState(true);
      return OpResult.Continue;
    }

    /// <summary>
    /// Cancels the current mode.
    /// </summary>
    /// <param name="reason">Reason for cancelling the operation. Escape key pressed.</param>
    public override void Cancel(OpCancelReason reason)
    {
      //set an undo point
      if (_internalDirty)
      {
        _owner.SetUndoPoint("Scan Order", null);
      }
      _owner.AtomCommander.SendCommandAsync(new ScanToolCommand());
      _owner.Invalidate(_mainWnd.ScreenRect);
    }
    #endregion
    #region Operations
    /// <summary>
    /// Sets the new selection of group atoms based on the first selected item.
    /// </summary>
    /// <param name="group">The selection frame for the group.</param>
    protected void SetActiveGroup(DesignSelection group)
    {
      if (group == null)
      {
        return;
      }

      SetActiveGroup(group.Atom as AtomOpen);
    }

    /// <summary>
    /// Sets the new selection of group atoms based on the first selected item.
    /// </summary>
    /// <param name="atom">The selection atom for the group.</param>
    protected void SetActiveGroup(AtomOpen atom)
    {
      // The list is reused and cleared rather than replaced; with a null group it stays empty.
      if (_scanableChildren == null)
      {
        _scanableChildren = new List<PelteMex.Atom.Atom>();
      }
      else
      {
        _scanableChildren.Clear();
      }

      if (atom == null)
      {
        return;
      }

      foreach (PelteMex.Atom.Atom child in atom.Children)
      {
        if (child.IsScannable())
        {
          _scanableChildren.Add(child);
        }
      }

      // A new group always starts numbering from position 1.
      _currentOrderIdx = 1;

      // Active atom overlays remain visible, so we need to invalidate the existing rect.
      if (_activeGroup != null)
      {
        _activeGroup.Invalidate(_mainWnd);
      }

      // Remove empty indexes by populating them.
      RemoveEmpties();

      _activeGroup = new DesignSelection(SelectionFrameStyle.Selection, atom);
      _activeGroup.Invalidate(_mainWnd); // Makes sure resizers will show up, too.
    }

    /// <summary>
    /// Indicates if the point is over one of the scannable child atoms.
    /// </summary>
    /// <param name="pt">Point to test.</param>
    /// <returns>The children that is selected</returns>
    protected PelteMex.Atom.Atom OverlayHitTest(Drawing.Point pt)
    {
      AtomOpen activeAtom = this.ActiveGroupAtom;
      if ((activeAtom != null) && activeAtom.HasChildren)
      {
        foreach (PelteMex.Atom.Atom atom in activeAtom.Children)
        {
          // An indicator sits at the item's top-left corner with a fixed size of 35 by 20 screen
          // pixels.
          Drawing.Rectangle rect = GetOverlayRect(atom);
          // Items that cannot be scanned have no indicator and cannot be hit.
          if (atom.IsScannable() && rect.Contains(pt))
          {
            return atom;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Compares the scan orders between 2 atoms
    /// </summary>
    /// <param name="item1">atom item 1</param>
    /// <param name="item2">atom item 2</param>
    /// <returns>Difference of the scan orders</returns>
    protected int SortScanOrder(Atom item1, Atom item2)
    {
      // Subtraction works as a comparison while orders stay small, as they do here.
      return (item1.ScanOrder - item2.ScanOrder);
    }

    /// <summary>
    /// Based on existing indexes, reindexes all the items in the list, 
    /// in case there are any "holes".
    /// </summary>
    protected void ConsolidateIndexes()
    {
      // Renumbers from 1 in the existing order, closing holes. Example: 2,5,9 become 1,2,3.
      _scanableChildren.Sort(SortScanOrder);

      int sequence = 1;
      foreach (Atom atomToSet in _scanableChildren)
      {
        atomToSet.ScanOrder = sequence;
        ++sequence;
      }
    }

    /// <summary>
    /// Compares the location of the atoms. Top before bottom, then left before right.
    /// </summary>
    /// <param name="item1">atom item 1</param>
    /// <param name="item2">atom item 2</param>
    /// <returns>Difference of the positions</returns>
    protected int SortTLBR(Atom item1, Atom item2)
    {
      float X1 = item1.BoundingBox.X; float Y1 = item1.BoundingBox.Y;
      float X2 = item2.BoundingBox.X; float Y2 = item2.BoundingBox.Y;
      // Rows are compared by exact Y; a fractional difference under 1 truncates to 0, so such
      // items are treated as equal instead of being ordered by X.
      float diffY = Y1 - Y2;
      if (diffY != 0)
      {
        return (int)diffY;
      }
      return (int)(X1 - X2);
    }

    /// <summary>
    /// Compacts the order without clearing existing orders, but just move empty ones to the end.
    /// </summary>
    protected void RemoveEmpties()
    {
      // Items with order 0 or below count as unnumbered; numbered ones keep their values and only
      // the unnumbered ones are appended after the highest.
      int maxOrderValue = 0;
      List<Atom> emptyAtoms = new List<Atom>();
      foreach (Atom atomToSet in _scanableChildren)
      {
        if (atomToSet.ScanOrder <= 0)
        {
          emptyAtoms.Add(atomToSet);
        }
        if (atomToSet.ScanOrder > maxOrderValue)
        {
          maxOrderValue = atomToSet.ScanOrder;
        }
      }

      if (emptyAtoms.Count <= 0)
      {
        return;
      }

      // Unnumbered items start one past the current maximum. Example: orders 1,2,4 plus two
      // unnumbered items give those items 5 and 6.
      maxOrderValue++;

      // Sort the empty atoms
      // by the position on the screen.
      emptyAtoms.Sort(SortTLBR);

      // Move Empty atoms down the maxOrderValue.
      foreach (Atom atomToSet in emptyAtoms)
      {
        atomToSet.ScanOrder = maxOrderValue;
        ++maxOrderValue;
      }
    }

    /// <summary>
    /// Sets the scan order to the selected atom.
    /// </summary>
    /// <param name="atomToSet">The scanable atom to set</param>
    protected void SetScanOrder(Atom atomToSet)
    {
      AtomOpen atom = atomToSet.Parent;
      if (atom == null)
      {
        return;
      }

      // Make sure we're set to manual.
      if (atom.GroupScanType != GroupScanType.Custom)
      {
        atom.GroupScanType = GroupScanType.Custom;
        _owner.Invalidate(atom.ScreenRect);
      }

      // Move if out of order.
      int prevOrder = atomToSet.ScanOrder;
      // An item moving earlier: items from the current index up to just before its old slot each
      // shift one later, so the numbers stay a gap-free sequence. Example: setting old 5 at index
      // 2 turns 2,3,4 into 3,4,5.
      if (prevOrder > _currentOrderIdx)
      {
        foreach (Atom child in _scanableChildren)
        {
          if ((child.ScanOrder >= _currentOrderIdx)
            && (child.ScanOrder > 0) && (child.ScanOrder < prevOrder))
          {
            ++child.ScanOrder;
            _owner.Invalidate(GetOverlayRect(child));
          }
        }
      }
      else
      {
        // An item moving later or staying put: items after its old slot up to the current index
        // each shift one earlier. Example: setting old 1 at index 3 turns 2,3 into 1,2. Items with
        // order 0 or below are never shifted.
        foreach (Atom child in _scanableChildren)
        {
          if ((child.ScanOrder <= _currentOrderIdx)
            && (child.ScanOrder > 0) && (child.ScanOrder > prevOrder))
          {
            --child.ScanOrder;
            _owner.Invalidate(GetOverlayRect(child));
          }
        }
      }

      // Post-increment gives this item the current index, then advances it for the next click.
      atomToSet.ScanOrder = _currentOrderIdx++;
      // Wraps once every scannable child has been numbered, so the next click starts again at 1.
      if (_currentOrderIdx > _scanableChildren.Count)
      {
        _currentOrderIdx = 1;
      }
      _owner.Invalidate(GetOverlayRect(atomToSet));
      MakeDirty(atomToSet);
    }

    /// <summary>
    /// Get the screen rectangle for the overlay of scan indicator of an atom
    /// </summary>
    /// <param name="atom">The atom to get the indicator rectangle</param>
    /// <returns>the drawing rectangle for the scan indicator</returns>
    protected Drawing.Rectangle GetOverlayRect(PelteMex.Atom.Atom atom)
    {
      if (atom == null)
      {
        return Drawing.Rectangle.Empty;
      }

      // Start with atom's bounds.
      Drawing.Rectangle rect = atom.ScreenRect;

      // Replace width and height with overlay dimensions.
      rect.Width = _overlayWidth;
      rect.Height = _overlayHeight;

      return rect;
    }

    /// <summary>
    /// Check the state of the Ctrl and Shift keys and record them if changed.
    /// </summary>
    /// <param name="doResize">Whether we need to resize the overlays.</param>
    protected void UpdateShiftState(bool doResize)
    {
      bool shift = ((int)AtomCore.KeyState.ModifierKeys & (int)DVAtlasCore.RubiconRefactorInterfaces.Keys.Shift) != 0;
      bool ctrl = ((int)AtomCore.KeyState.ModifierKeys & (int)DVAtlasCore.RubiconRefactorInterfaces.Keys.Control) != 0;
      // Key state is only recorded; doResize is not used here.
      if ((shift != _shiftState) || (ctrl != _ctrlState))
      {
        _shiftState = shift;
        _ctrlState = ctrl;
      }
    }

    /// <summary>
    /// Handles a request for the context menu.
    /// </summary>
    /// <param name="e">MouseEvent arguments.</param>
    protected void ObjectMenu(DVAtlasCore.Input.MouseEventArgs e)
    {
      // do nothing
    }

    /// <summary>
    /// Make an atom dirty.
    /// </summary>
    /// <param name="atom">Atom to make dirty.</param>
    protected void MakeDirty(PelteMex.Atom.Atom atom)
    {
      _owner.MakeDirty(atom);
      _internalDirty = true;
    }
    #endregion
  }
}
