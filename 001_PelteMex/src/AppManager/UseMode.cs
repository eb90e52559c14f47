/*
 * Handles use mode, where a user drags atoms whose DragType allows it, either with the mouse
 * (press, move past a threshold, release) or with select input (select the atom, then select a
 * target, after which the drop is animated). MainWindow_MouseAction is subscribed in OnStart and
 * drives a state machine held in _dragState. InitDrag records the atom and start point, StartDrag
 * builds a UseModeMoveItem, and PreEndDrag with PostEndDrag, or CancelDrag, finish the drag. Along
 * the way, script events are fired on the dragged atom and its targets. Escape cancels a drag or
 * asks to exit, and OnStop saves the current page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Runtime.Versioning;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.AseAtom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.Commands;
using CommonRefactor.Base.Threading;
using System.Threading.Tasks;

namespace PelteMex.AppManager {
  public class UseMode : AppModeHandler {
    /// <summary>
    /// None is idle; MouseStart means an atom was pressed but not yet moved past the threshold;
    /// MouseDragging means a move item follows the mouse; SelectStart waits for the SelectUp that
    /// began a select drag; SelectTarget waits for a select on a target atom.
    /// </summary>
    private enum DragState {
      None,
      MouseStart,
      MouseDragging,
      SelectStart,
      SelectTarget,
      SelectAnim,
    }

    const float _atomPlacementMargin = 10;
    const int _dragMoveThreshold = 1; // Pixels moved before dragging is initiated
    UseModeMoveItem _moveItem;        // Item being dragged
    DragState _dragState;
    MovableObjectType _dragType;
    /// <summary>
    /// Set by InitDrag and not cleared when a drag ends; CancelDrag reads its DragType to decide
    /// whether to cancel as a copy.
    /// </summary>
    Atom.Atom _dragAtom;
    Page _dragAtomPage;
    /// <summary>
    /// The press point for mouse drags, or the centre of the atom's screen rect for select drags;
    /// the drag animator also reads it as its starting value.
    /// </summary>
    Point _dragStartPos;

    bool _dragBlinkState;
    System.Timers.Timer _dragBlinkTimer;

    /// <summary>
    /// True while ExitUseMode awaits the exit prompt, so a second Escape is ignored instead of
    /// starting another exit.
    /// </summary>
    bool _inAskExit;

    // Constructor
    public UseMode (MainWindowHost owner) : base(owner, ApplicationMode.Use) {
      // Toggles the outline of the dragged atom every 300 ms while a select drag waits for its
      // target.
      _dragBlinkTimer = new System.Timers.Timer();
      _dragBlinkTimer.Interval = 300;
      // Setting SynchronizingObject makes the timer raise Elapsed through that ISynchronizeInvoke
      // instead of on a thread-pool thread.
      _dragBlinkTimer.SynchronizingObject = new SynchronizationContextInvoke(_dragBlinkTimer);
      _dragBlinkTimer.Elapsed += _dragBlinkTimer_Tick;
    }

    void _dragBlinkTimer_Tick(object sender, EventArgs e) {
      _dragBlinkState = !_dragBlinkState;
      SetDragHighlight(_dragBlinkState);
    }

    /// <summary>
    /// Draws or removes a black outline on the atom being moved; does nothing when no move item
    /// exists.
    /// </summary>
    void SetDragHighlight(bool highlightOn) {
      if (_moveItem != null) {
        PelteMex.Atom.ScreenModelHelperFactory.Create().HighlightAtom(_moveItem.Atom, highlightOn, HighlightStyle.Outline, System.Drawing.Color.Black, false);
        _moveItem.Invalidate();
      }
    }

    /// <summary>
    /// Cancels any active drag and runs the cancel scripts. For copy drags it also detaches and
    /// disposes the copied atom, then invalidates its former parent.
    /// </summary>
    public void CancelLastDragDrop() {
      if (_moveItem == null) {
        return;
      }

      bool wasCopy = _dragType == MovableObjectType.Copy;
      // Must be read before CancelDrag, which sets _moveItem to null.
      Atom.Atom dragAtom = _moveItem.Atom;
      CancelDrag(true, true);

      if (wasCopy && dragAtom != null) {
        AtomOpen origParent = dragAtom.Parent;
        dragAtom.Parent = null;
        dragAtom.Dispose();
        if (origParent != null) {
          origParent.Invalidate();
        }
      }
    }

    /// <summary>
    /// The handler is subscribed only when entering from another mode, so restarting Use mode does
    /// not add it twice.
    /// </summary>
    public override void OnStart (ApplicationMode prevMode) {
      if (prevMode != ApplicationMode.Use) {
        _dragState = DragState.None;
        _moveItem = null;

        _owner.MainWindow.MouseAction += new PelteMex.Atom.MainWindow.MouseActionEvent(MainWindow_MouseAction);
        _owner.MainWindow.FitCurrentPage();
      }
    }

    public override void OnStop (ApplicationMode newMode) {
      // A new delegate for the same method and instance compares equal, so this removes the
      // handler added in OnStart.
      _owner.MainWindow.MouseAction -= new PelteMex.Atom.MainWindow.MouseActionEvent(MainWindow_MouseAction);

      CancelDrag(true, false);
      // Switching to None skips the save; any other mode saves the page if it is dirty or marked
      // AlwaysSave.
      if (newMode != ApplicationMode.None) {
        SavePage(_owner.MainWindow.CurrentPage);
      }
    }

    /// <summary>
    /// A page change cancels the drag silently, with no cancel scripts.
    /// </summary>
    public override void OnPrePageChanged (Page curPage, bool isUndoRedo) {
      CancelDrag(true, false);
    }

    /// <summary>
    /// After an undo or redo the new page is marked dirty, refreshed, and sent its PageOpen script
    /// with itself as ThisObject.
    /// </summary>
    public override void OnPostPageChanged (Page newPage, bool isUndoRedo) {
      if (isUndoRedo && newPage != null) {
        newPage.IsDirty = true;
        _owner.MainWindow.RefreshPage(newPage);
        newPage.HandleEvent(ScriptEventType.PageOpen, new[] { new EventObjectSetting(EventObjectType.ThisObject, newPage) });
      }
    }

    public override void OnKeyDown (KeyEventArgs e) {
      if (e.KeyCode == Keys.Escape) {
        // During a drag, Escape undoes the move and fires DragCancel/TargetCancel; otherwise the
        // base class gets the key first, and exit is started only if the key is still unhandled.
        if (_dragState != DragState.None) {
          CancelDrag(true, true);
        } else {
          //If we're in the middle of a Go To or Exit we don't need to confirm the it
          //So return early and don't raise the event
          if (_inAskExit) {
            return;
          }

          base.OnKeyDown(e);
          if (!e.Handled) {
            //Fire and Forget
            ExitUseMode();
          }
        }
      } else {
        base.OnKeyDown(e);
      }
    }

    /// <summary>
    /// CancelDrag runs first so no drag survives while the exit prompt is open.
    /// </summary>
    private async void ExitUseMode()
    {
      CancelDrag(true, false);

      _inAskExit = true;

      await AtomSystem.ExitApplication(_owner.MainWindow, true, false);

      _inAskExit = false;
    }

    /// <summary>
    /// System buttons go only to the focused atom, if there is one.
    /// </summary>
    public override void OnSysButtonDown (SysButton eBtn) {
      if (_owner.MainWindow.Focus != null) {
        _owner.MainWindow.Focus.OnSysButtonDown(eBtn);
      }
    }

    bool MainWindow_MouseAction (MouseActionType type, Atom.Atom atom, MouseEventArgs atomArgs, MouseEventArgs origArgs) {
      if (type == MouseActionType.SelectCancel) {
        CancelDrag(true, false);
        return true;
      }

      // While in SelectStart, every action is consumed; only the SelectUp that finishes the
      // initial select advances to SelectTarget and switches the input method to drag-target
      // flags.
      if (_dragState == DragState.SelectStart) {
        if (type == MouseActionType.SelectUp) {
          _dragState = DragState.SelectTarget;
          _owner.ResetInputMethod(ScreenModelFlags.DragTarget);
        }
        return true;
      }

      if (_dragState == DragState.SelectTarget) {
        // Only a SelectUp on a target atom ends the select drag; other actions are consumed and
        // ignored.
        if (type == MouseActionType.SelectUp && atom != null && atom.IsTarget) {
          _owner.SuspendInputMethod();

          // The target's DynamicInsert is saved and set to Never for the drop, and AnimateEndDrag
          // restores it afterwards; targets that are not AtomOpen keep the default of Never.
          AtomOptionVisibility visibility = AtomOptionVisibility.Never;
          AtomOpen atomOpen = atom as AtomOpen;
          if (atomOpen != null) {
            visibility = atomOpen.DynamicInsert;
            atomOpen.DynamicInsert = AtomOptionVisibility.Never;
          }

          if (PreEndDrag(atom, atomArgs, origArgs.Location)) {
            // The handler returns true right away while the drop animates asynchronously.
            FireAndForget(AnimateEndDrag(atom, atomArgs, origArgs.Location, atomOpen, visibility));
          }
        }
        return true;
      }

      if (type == MouseActionType.SelectDown) {
        if (_dragState == DragState.None) {
          //Changed to the point the mouse was pressed before changed to hidden mode on target press
          Point p;
          // Select drags start from the atom's centre; a rect at (100,40) sized 60x20 gives
          // (130,50).
          if (atom != null) {
            Rectangle ar = atom.ScreenRect;
            p = new Point(ar.X + ar.Width/2, ar.Y + ar.Height/2);
          } else {
            p = new Point();
          }

          if (!InitDrag(atom, p)) {
            return false;
          }

          // Select drags fire no enter/leave events while moving.
          StartDrag(false);

          _dragBlinkState = true;
          _dragBlinkTimer.Start();

          _dragState = DragState.SelectStart;
          return true;
        }
      } else {
        // A Down only records the pending drag; Move and Up are ignored (returned false) unless a
        // mouse drag is pending or active.
        if (type == MouseActionType.Down) {
          return InitDrag(atom, origArgs.Location);
        } else if (_dragState != DragState.MouseStart && _dragState != DragState.MouseDragging) {
          return false;
        }
      }

      if (type == MouseActionType.Move) {
        if (_dragState == DragState.MouseStart) {
          // Strict comparison with a threshold of 1: a move of 2 pixels on either axis starts the
          // drag, while a move of 1 pixel does not.
          if (Math.Abs(origArgs.X - _dragStartPos.X) > _dragMoveThreshold || Math.Abs(origArgs.Y - _dragStartPos.Y) > _dragMoveThreshold) {
            StartDrag(true);
          }
        }

        if (_dragState == DragState.MouseDragging) {
          if (_moveItem != null) {
            UpdateMoveItem(origArgs.Location);
          }
        }
      } else if (type == MouseActionType.Up) {
        // Releasing before the drag started counts as a click; PreEndDrag forwards the press to
        // the atom and returns false.
        if (!PreEndDrag(atom, atomArgs, origArgs.Location)) {
          return false;
        }
        
        // With no eligible parent under the pointer, the move is undone and the cancel scripts
        // run.
        if (_moveItem.CurParent == null) {
          CancelDrag(true, true);
          return true;
        }

        return PostEndDrag(atom, atomArgs, origArgs.Location);
      }

      return true;
    }

    // Check for eligible targets and call MoveItem.Move
    bool UpdateMoveItem (Point p) {
      if (_moveItem == null) {
        return false;
      }

      return _moveItem.Move(p, false, delegate (Atom.Atom newParent) {
        return (newParent.IsTarget);
      });
    }

    // Script event generation

    bool IsCancelReturnValue (object obj) {
      if (obj == null) {
        return false;
      }

      try {
        return !Convert.ToBoolean(obj);
      } catch {
        return false;
      }
    }

    bool ToBoolean (object obj) {
      if (obj == null) {
        return false;
      }

      try {
        return Convert.ToBoolean(obj);
      } catch {
        return false;
      }
    }

    /// <param name="wait">Evaluate (wait) or Execute (no wait) event?</param>
    object FireDragAction (ScriptEventType eventType, Atom.Atom dragObject, Atom.Atom targetObject, bool wait) {
      ScriptEvent evt = dragObject.Events.GetValidEvent(eventType);
      if (evt == null) {
        return null;
      }

      EventObjectSetting[] eos = {
        new EventObjectSetting(EventObjectType.ThisObject, dragObject),
        new EventObjectSetting(EventObjectType.DragObject, dragObject),
        new EventObjectSetting(EventObjectType.TargetObject, targetObject)
      };

      if (wait) {
        return _owner.MainWindow.EvaluateEvent(evt, eos);
      }

      _owner.MainWindow.ExecuteEvent(evt, eos);
      return true;
    }

    /// <param name="wait">Evaluate (wait) or Execute (no wait) event?</param>
    object FireTargetAction (ScriptEventType eventType, Atom.Atom dragObject, Atom.Atom targetObject, bool wait) {
      ScriptEvent evt = targetObject.Events.GetValidEvent(eventType);
      if (evt == null) {
        return null;
      }

      EventObjectSetting[] eos = {
        new EventObjectSetting(EventObjectType.ThisObject, targetObject),
        new EventObjectSetting(EventObjectType.DragObject, dragObject),                
        new EventObjectSetting(EventObjectType.TargetObject, targetObject)
      };

      if (wait) {
        return _owner.MainWindow.EvaluateEvent(evt, eos);
      }

      _owner.MainWindow.ExecuteEvent(evt, eos);
      return true;
    }

    // Drag and Drop
    bool InitDrag (Atom.Atom atom, Point dragOfs) {
      if (atom == null || atom.DragType == MovableObjectType.None || atom.MainWindow.ProjectContext.IsExecutingExclusive) {
        return false;
      }

      _dragState = DragState.MouseStart;
      _dragAtom = atom;
      _dragType = atom.DragType;
      _dragAtomPage = _dragAtom.PageOf();
      _dragStartPos = dragOfs;

      return true;
    }

    /// <summary>
    /// Requires the dragged atom to have a parent. The parent is passed as target only if it is a
    /// target, and TargetStart fires only then. The move item's constructor sends the Start move
    /// command.
    /// </summary>
    void StartDrag (bool fireEnterLeaveEvents) {
      bool parentIsTarget = _dragAtom.Parent.IsTarget;

      FireDragAction(ScriptEventType.DragStart, _dragAtom, parentIsTarget ? _dragAtom.Parent : null, false);
      if (parentIsTarget) {
        FireTargetAction(ScriptEventType.TargetStart, _dragAtom, _dragAtom.Parent, false);
      }

      _moveItem = new UseModeMoveItem(this, _dragAtom, _dragStartPos, (_dragAtom.DragType == MovableObjectType.Copy), parentIsTarget, fireEnterLeaveEvents);
      _dragState = DragState.MouseDragging;
      _owner.OnDragDrop(true);
    }

    // Called before the animation, with whether or not to keep going with the drop
    bool PreEndDrag (Atom.Atom atom, MouseEventArgs atomArgs, Point toPos) {
      // No move item exists yet, so the drag is reset and the press goes to the atom as an
      // ordinary mouse down.
      if (_dragState == DragState.MouseStart) {
        CancelDrag(false, false);
        if (atom != null) {
          atom.OnMouseDown(atomArgs);
        }
        return false;
      }

      // Stops the blink and removes the outline before the animation or drop.
      _dragBlinkTimer.Stop();
      _dragBlinkState = false;
      SetDragHighlight(false);

      return true;
    }

    // Called after the animation, actually does the (non-visual) drop
    bool PostEndDrag (Atom.Atom atom, MouseEventArgs atomArgs, Point toPos) {
      SetDragHighlight(false);

      // Copy drags end as copy and dynamic. DragDrop always fires. TargetAdd fires when the parent
      // changed or for copies, and TargetRemove fires on the old parent only for real moves. A
      // move from A to B fires DragDrop, TargetAdd on B and TargetRemove on A; a copy dropped back
      // into A fires DragDrop and TargetAdd on A.
      bool copyAndDynamic = (_dragType == MovableObjectType.Copy);
      if (!_moveItem.EndMove(copyAndDynamic, copyAndDynamic)) {
        _dragState = DragState.None;
        return false;
      }

      _dragState = DragState.None;
      FireDragAction(ScriptEventType.DragDrop, _moveItem.Atom, _moveItem.CurParent, false);
      if (_moveItem.OrigParent != _moveItem.CurParent || copyAndDynamic) {
        FireTargetAction(ScriptEventType.TargetAdd, _moveItem.Atom, _moveItem.CurParent, false);
      }
      if (_moveItem.OrigParent != _moveItem.CurParent && !copyAndDynamic) {
        FireTargetAction(ScriptEventType.TargetRemove, _moveItem.Atom, _moveItem.OrigParent, false);
      }

      _owner.OnDragDrop(false);

      return true;
    }

    async Task AnimateEndDrag(Atom.Atom atom, MouseEventArgs atomArgs, Point toPos, AtomOpen ao, AtomOptionVisibility prevDyn)
    {
      // A failed or timed-out animation cancels the move instead of dropping. Input is resumed and
      // reset to the default screen model in both cases.
      if (await AnimateDrag(toPos))
      {
        PostEndDrag(atom, atomArgs, toPos);
      }
      else {
        CancelDrag(true, false);
      }

      // Restoration happens after both drop and cancel, so the target's saved DynamicInsert value
      // is always put back.
      if (ao != null)
      {
        ao.DynamicInsert = prevDyn;
      }

      _owner.ResumeInputMethod(false);

      _owner.ResetInputMethod(InputMethod.DEFAULT_SCREENMODEL_FLAGS);
    }

    /// <summary>
    /// Races the animation against a 2000 ms delay. On timeout the animator is stopped and false is
    /// returned; otherwise the animator's own result is returned.
    /// </summary>
    private async Task<bool> AnimateDrag(Point endPos)
    {
      var anim = new DragAnimator(this);

      var animationTask = anim.Animate(endPos);
      const int millisecondTimeout = 2000;

      if (await Task.WhenAny(animationTask, Task.Delay(millisecondTimeout)) != animationTask)
      {
        anim.Cancel();
        return false;
      }

      return await animationTask;
    }

    // Reset everything related to the drag mode
    void CancelDrag (bool cancelMove, bool runScript) {
      // Only the SelectTarget state switched the input method to drag-target flags, so only then
      // is it reset.
      if (_dragState == DragState.SelectTarget) {
        _owner.ResetInputMethod(InputMethod.DEFAULT_SCREENMODEL_FLAGS);
      }
      _dragState = DragState.None;

      _dragBlinkTimer.Stop();
      _dragBlinkState = false;
      SetDragHighlight(false);
      _owner.OnDragDrop(false);

      if (_moveItem == null) {
        return;
      }

      if (cancelMove) {
        _moveItem.CancelMove(_dragAtom != null && _dragAtom.DragType == MovableObjectType.Copy);
      }

      if (runScript) {
        Atom.Atom targetAtom = _moveItem.OrigParent;
        if (!_moveItem.OrigParent.IsTarget) {
          targetAtom = null;
        }
        FireDragAction(ScriptEventType.DragCancel, _moveItem.Atom, targetAtom, false);
        if (targetAtom != null) {
          FireTargetAction(ScriptEventType.TargetCancel, _moveItem.Atom, targetAtom, false);
        }
      }

      _moveItem = null;
    }

    void SavePage (Page page) {
      if (page != null) {
        if (page.IsDirty || page.AlwaysSave) {
          page.Save();
        }
      }
    }

    /// <summary>
    /// Swallows any exception from the task, so the async void method never rethrows it to the
    /// caller's context.
    /// </summary>
    static async void FireAndForget (Task task) {
      try {
        await task.ConfigureAwait(false);
      } catch (Exception) {
      }
    }

    // UseModeMoveItem

    class UseModeMoveItem : MoveItem {
      UseMode _owner;
      bool _fireEnterLeaveEvents;
      bool _isCopy;
      /// <summary>
      /// A one-element array holding this item, in the form AtomMoveCommand takes.
      /// </summary>
      MoveItem[] _moveItem;    // Used for GroupAction commands

      public UseModeMoveItem (UseMode owner, Atom.Atom atom, Point dragPos, bool isCopy, bool inEligibleParent, bool fireEnterLeaveEvents) 
        : base (atom, atom.Parent, dragPos, ApplicationMode.Use, isCopy, inEligibleParent, owner) {
        _owner = owner;
        _fireEnterLeaveEvents = fireEnterLeaveEvents;
        _isCopy = isCopy;

        _moveItem = new[] { this };
        _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_moveItem, PelteMex.Rubicon.Drawing.Commands.AtomMoveState.Start, isCopy, false));
      }

      protected override void EnterParent (AtomOpen newParent) {
        if (!_fireEnterLeaveEvents || newParent == null || !newParent.IsTarget) {
          return;
        }
        _owner.FireDragAction(ScriptEventType.DragEnter, _atom, newParent, false);
        _owner.FireTargetAction(ScriptEventType.TargetEnter, _atom, newParent, false);
      }

      protected override void LeaveParent (AtomOpen oldParent) {
        if (!_fireEnterLeaveEvents || oldParent == null || !oldParent.IsTarget) {
          return;
        }
        _owner.FireDragAction(ScriptEventType.DragLeave, _atom, oldParent, false);
        _owner.FireTargetAction(ScriptEventType.TargetLeave, _atom, oldParent, false);
      }

      public override bool Move (PointF p, bool pointIsCenter, Atom.Atom.AtomCallbackDelegate eligibleParent) {
        bool moved = base.Move(p, pointIsCenter, eligibleParent);
        if (moved) {
          _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_moveItem, PelteMex.Rubicon.Drawing.Commands.AtomMoveState.DoMove, _isCopy, false));
        }

        return moved;        
      }

      public override bool EndMove (bool isCopy, bool isDynamic) {
        if (this._moveItem == null) {
          return false;
        }

        // Unique ids are taken before base.EndMove runs; the EndMove command sends these ids
        // instead of the items.
        List<String> origIdentifier = new List<string>(this._moveItem.Select(mi => mi.Atom.UniqueId));

        bool result = base.EndMove(isCopy, isDynamic);
        if (result) {
          _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(origIdentifier, PelteMex.Rubicon.Drawing.Commands.AtomMoveState.EndMove, isCopy, false));
        }
        return result;        
      }

      public override void CancelMove (bool isCopy) {
        base.CancelMove(isCopy);
        _owner.AtomCommander.SendCommandAsync(new AtomMoveCommand(_moveItem, PelteMex.Rubicon.Drawing.Commands.AtomMoveState.EndMove , isCopy, false));
      }
    }

    /// Drag animator
    ///
    private class DragAnimator : IAnimatable
    {
      public const float DragTime = 1.0f;
      private Dragimator _animator;

      private UseMode _owner;
      public DragAnimator(UseMode owner)
      {
        _owner = owner;
      }

      TaskCompletionSource<bool> _animationTaskCompletionSource;

      public Task<bool> Animate(Point endPos)
      {
        if (_animationTaskCompletionSource != null)
        {
          return Task.FromResult(false);
        }
        _animationTaskCompletionSource = new TaskCompletionSource<bool>();
        _animator = new Dragimator(this);
        // If the animator refuses to start, the task completes with false immediately.
        if (!_animator.AnimateTo(endPos, DragTime, AnimFlag.StartNow))
        {
          _animationTaskCompletionSource.SetResult(false);
        }
        return _animationTaskCompletionSource.Task;
      }

      #region IAnimatable Members

      public Point AnimatableValue
      {
        // The animation starts from the drag start point, and each value it produces is passed to
        // UpdateMoveItem.
        get { return _owner._dragStartPos; }
        set { _owner.UpdateMoveItem(value); }
      }

      public Point AnimatableMinValue
      {
        get { return new Point(0, 0); }
      }

      public Point AnimatableMaxValue
      {
        get { return new Point(_owner._owner.MainWindow.Size); }
      }

      /// <summary>
      /// Completes with true whatever the AnimResult is; TrySetResult leaves an already completed
      /// task unchanged.
      /// </summary>
      public void AnimatableDone(AnimResult result, object tag)
      {
        _animationTaskCompletionSource?.TrySetResult(true);
        _animationTaskCompletionSource = null;
        _owner.Owner.ResetInputMethod();
      }

      #endregion

      public void Cancel()
      {
        _animator.Stop();
        _animationTaskCompletionSource?.TrySetResult(false);
        _animationTaskCompletionSource = null;
        _owner.Owner.ResetInputMethod();
      }
    }
  }
}
