/*
 * Implements a touch input method that selects an item when the pointer is lifted over it, but
 * only after it has been held on that item for the hold time. The mouse handlers track the item
 * under the pointer. OnUpdate sets _okToSelect once the hold time has passed. OnMouseUp then
 * selects the item either at once or after a release time, which OnUpdate finishes. A new press
 * during that wait resets the method instead of starting a touch.
 */
using System;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.LWData;

namespace PelteMex.Atom
{
  public class InputMethodTouchExit : InputMethod
  {
    public const string SETTING_HOLDTIME = "TouchExitHoldTime";
    public const string SETTING_RELEASETIME = "TouchExitReleaseTime";
    public const int DEFAULT_HOLDTIME    = 0;
    public const int DEFAULT_RELEASETIME = 0;
    private const int RESET_VAL = -1;


    private int _holdTime;
    private int _releaseTime;
    private int _clickStart;
    private int _releaseStart;
    /// <summary>
    /// Set once the current item has been held long enough. With zero hold time it is set on every
    /// press, and OnMouseUp selects only while it is set.
    /// </summary>
    private bool _okToSelect;

    private bool _mouseDown;
    private IScreenModelItem _curItem;
    private MouseEventArgs _curArgs;

    private bool ClickInProgress { get { return _clickStart != RESET_VAL; } }
    private bool WaitingOnReleaseTime { get { return _releaseStart != RESET_VAL; } }

    // Constructor
    public InputMethodTouchExit(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
    {
      _type = InputMethodType.TouchExit;
      Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
      Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

      _clickStart = RESET_VAL;
      _releaseStart = RESET_VAL;
      ReloadSettings();
    }

    // Reset
    public override void Reset(ScreenModelFlags flags)
    {
      _clickStart = RESET_VAL;
      _releaseStart = RESET_VAL;
      _okToSelect = false;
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
      if (WaitingOnReleaseTime)
      {
        // A press while a delayed selection is pending cancels that selection and starts no new
        // touch.
        Reset();
        return;
      }
      _mouseDown = true;
      _curItem = HitTest(e.Location);
      _curArgs = e;
      if (_curItem != null)
        HighlightItem(_curItem, true, true);
      if (_holdTime > 0)
      {
        _okToSelect = false;
        _clickStart = Environment.TickCount;
      }
      else
        _okToSelect = true;
    }

    public override void OnMouseMove(MouseEventArgs e)
    {
      if (!_mouseDown)
        return;

      IScreenModelItem curHit = HitTest(e.Location);
      // Any change of item, including a move onto empty space, drops the hold timer.
      if (curHit != _curItem || (curHit != null && _curItem != null && curHit.Identifier != _curItem.Identifier))
      {
        _curArgs = e;
        _clickStart = RESET_VAL;
        if (_curItem != null)
        {
          HighlightItem(_curItem, false, true);
          _curItem.PendingSelectionPercentage = 0;
        }

        if (curHit != null && _holdTime > 0)
        {
          _okToSelect = false;
          _clickStart = Environment.TickCount;
        }
        _curItem = curHit;
        if (_curItem != null)
          HighlightItem(curHit, true, true);
      }
    }

    public override void OnMouseUp(MouseEventArgs e)
    {
      if (_curItem != null)
      {
        _curItem.PendingSelectionPercentage = 0;
        HighlightItem(_curItem, false, false);
      }
      _mouseDown = false;
      // With a release time, OnUpdate later selects using the args last stored by a press or move,
      // not this release event.
      if (_okToSelect && _curItem != null)
      {
        if (_releaseTime > 0)
          _releaseStart = Environment.TickCount;
        else
          DoSelection(_curItem, e);
      }
      else
        _clickStart = RESET_VAL;
    }

    protected override void OnUpdate()
    {
      int curTime = Environment.TickCount;
      if (WaitingOnReleaseTime)
      {
        if (_curItem != null)
        {
          // Example: with a release time of 400 and a lift at tick 5000, selection happens at the
          // first update at or after tick 5400.
          if (curTime - _releaseStart >= _releaseTime)
          {
            DoSelection(_curItem, _curArgs);
          }
        }
      }
      else if (ClickInProgress)
      {
        if (curTime - _clickStart >= _holdTime)
        {
          _okToSelect = true;
          _clickStart = RESET_VAL;
          // Re-highlights the item if it has lost its highlight, so the user sees that lifting
          // will now select it.
          if (_curItem != null && !_curItem.Highlighted)
          {
            HighlightItem(_curItem, true, true);
          }
        }
      }
    }

    #region defaults
    private const string SETTING_HIGHLIGHTSTYLE = "TouchExitHighlightStyle";
    private const string SETTING_HIGHLIGHTCOLOR = "TouchExitHighlightColor";
    #endregion
    /// <summary>
    /// Sets the highlight flag, style and colour on the item before the base call. isZoomed and
    /// suppressAudioCue are not passed on, so the base call uses its defaults.
    /// </summary>
    protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false)
    {
      if (item != null)
      {
        item.Highlighted = highlight;
        item.HighlightStyle = _highlightInfo.Style;
        item.HighlightColor = _highlightInfo.Color;
        base.HighlightItem(item, highlight, doHighlightEvent);
      }
    }
  }
}
