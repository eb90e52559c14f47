/*
 * Implements a touch input method that selects an item when the pointer comes down on it or moves
 * onto it. Selection happens at once, or after the pointer has stayed on one item for a hold time.
 * The mouse handlers record the pressed state, the item under the pointer and the latest event.
 * OnUpdate checks both timers against Environment.TickCount in milliseconds and fires any delayed
 * selection. After a selection, a release time can block further presses.
 */
using System;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.LWData;

namespace PelteMex.Atom
{
  public class InputMethodTouchEnter : InputMethod
  {
    public const string SETTING_HOLDTIME = "TouchEnterHoldTime";
    public const string SETTING_RELEASETIME = "TouchEnterReleaseTime";
    public const int DEFAULT_HOLDTIME   = 0;
    public const int DEFAULT_RELEASETIME = 0;
    private const string SETTING_HIGHLIGHTSTYLE = "TouchEnterHighlightStyle";
    private const string SETTING_HIGHLIGHTCOLOR = "TouchEnterHighlightColor";
    /// <summary>
    /// Sentinel for the start fields meaning that no timer is running.
    /// </summary>
    private const int RESET_VAL = -1;


    private int _holdTime;
    private int _releaseTime;
    private int _clickStart;
    private int _releaseStart;

    private bool _mouseDown;
    private IScreenModelItem _curItem;
    private MouseEventArgs _curArgs;

    private bool WaitingOnReleaseTime { get { return _releaseStart != RESET_VAL; } }
    private bool ClickInProgress { get { return _clickStart != RESET_VAL; } }


    public InputMethodTouchEnter(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
    {
      _type = InputMethodType.TouchEnter;
      Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
      Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

      _clickStart = RESET_VAL;
      _releaseStart = RESET_VAL;
      ReloadSettings();
    }

    public override void Reset(ScreenModelFlags flags)
    {
      _clickStart = RESET_VAL;
      _mouseDown = false;
      _curItem = null;
      _curArgs = null;
      base.Reset(flags);
    }

    public override void ReloadSettings()
    {
      _holdTime = LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);
      _releaseTime = LWDataManager.Settings.GetInteger(SETTING_RELEASETIME, DEFAULT_RELEASETIME);

      base.ReloadSettings();
    }

    public override void OnMouseDown(MouseEventArgs e)
    {
      // A press during the lockout is ignored but restarts the lockout, so the wait counts from
      // the last press.
      if (WaitingOnReleaseTime)
      {
        if (_releaseTime > 0)
          _releaseStart = Environment.TickCount;
        return;
      }

      _mouseDown = true;
      _curItem = HitTest(e.Location);
      _curArgs = e;
      // With a hold time, OnUpdate does the selection later. With zero, the item is selected on
      // the press itself.
      if (_holdTime > 0)
      {
        _clickStart = Environment.TickCount;
        HighlightItem(_curItem, true, true);
      }
      else
      {
        if (_curItem != null && _curArgs != null)
        {
          DoSelection(_curItem, e);
          if (_releaseTime > 0)
            _releaseStart = Environment.TickCount;
        }
      }
    }

    public override void OnMouseMove(MouseEventArgs e)
    {
      if (!_mouseDown || WaitingOnReleaseTime)
        return;

      _curArgs = e;
      IScreenModelItem curItem = HitTest(e.Location);
      // Moving onto another item clears the old one and restarts the hold timer, so the hold must
      // finish on one item. Moving onto empty space leaves no timer running.
      if (curItem != _curItem)
      {
        if (_curItem != null)
        {
          _curItem.PendingSelectionPercentage = 0;
          HighlightItem(_curItem, false, false);
        }
        _clickStart = RESET_VAL;
        if (curItem != null && _holdTime > 0)
          _clickStart = Environment.TickCount;

        _curItem = curItem;
        if (_curItem != null)
          HighlightItem(_curItem, true, true);
      }
    }

    public override void OnMouseUp(MouseEventArgs e)
    {
      if (!_mouseDown)
        return;

      if (_curItem != null)
      {
        _curItem.PendingSelectionPercentage = 0;
        HighlightItem(_curItem, false, false);
      }
      _mouseDown = false;
      // Lifting before the hold time has passed cancels the pending selection.
      _clickStart = RESET_VAL;
    }

    protected override void OnUpdate()
    {
      int curTime = Environment.TickCount;
      if (WaitingOnReleaseTime)
      {
        // Example: with a release time of 300 and a selection at tick 2000, updates up to tick
        // 2299 return early. The update at tick 2300 clears the wait, and the hold check still
        // runs in that same update.
        if (curTime - _releaseStart >= _releaseTime)
          _releaseStart = RESET_VAL;
        else
          return;
      }
      if (ClickInProgress)
      {
        if (curTime - _clickStart >= _holdTime)
        {
          // Clearing the timer first means the selection fires only once per hold.
          _clickStart = RESET_VAL;
          if (_curItem != null && _curArgs != null)
          {
            DoSelection(_curItem, _curArgs);
            if (_releaseTime > 0)
              _releaseStart = Environment.TickCount;
          }
        }
      }
    }
  }
}
