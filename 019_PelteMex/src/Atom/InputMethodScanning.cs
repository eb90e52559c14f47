namespace PelteMex.Atom;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>
///     Scanning input method.
/// </summary>
public class InputMethodScanning
    : InputMethod {
    /// <summary>
    ///     Setting key for scan type.
    /// </summary>
    public const string SETTING_TYPE = "ScanType";

    /// <summary>
    ///     Setting key for scan pattern.
    /// </summary>
    public const string SETTING_PATTERN = "ScanningPattern";

    /// <summary>
    ///     Setting key for scanning speed.
    /// </summary>
    public const string SETTING_SPEED = "ScanningSpeedMSec";

    /// <summary>
    ///     Setting key for scanning transition time.
    /// </summary>
    public const string SETTING_TRANSITIONTIME = "ScanningDelayMSec";

    /// <summary>
    ///     Setting key for scanning number of passes.
    /// </summary>
    public const string SETTING_NUMPASSES = "ScanningNumPasses";

    /// <summary>
    ///     Setting key for scanning zoom.
    /// </summary>
    public const string SETTING_ZOOM = "ScanningZoom";

    /// <summary>
    ///     Setting key for menu layout.
    /// </summary>
    public const string SETTING_MENULAYOUT = "ScanningMenuLayout";

    /// <summary>
    ///     Setting key for enable back button.
    /// </summary>
    public const string SETTING_ENABLEBACK = "ScanningEnableBack";

    /// <summary>
    ///     Setting key for enable reset button.
    /// </summary>
    public const string SETTING_ENABLERESET = "ScanningEnableReset";

    /// <summary>
    ///     Setting key for enabling menu first.
    /// </summary>
    public const string SETTING_MENUFIRST = "ScanningResetFirst";

    /// <summary>
    ///     Setting key for post-pass action.
    /// </summary>
    public const string SETTING_POSTPASSACTION = "ScanningPostPassAction";

    /// <summary>
    ///     Setting key for threshold/hold time.
    /// </summary>
    public const string SETTING_HOLDTIME = "Switch1HoldTimeMSec";

    /// <summary>
    ///     Setting key for release time.
    /// </summary>
    public const string SETTING_RELEASETIME = "ScanningReleaseTime";

    /// <summary>
    ///     Setting key for scan highlight style.
    /// </summary>
    private const string SETTING_HIGHLIGHTSTYLE = "ScanningHighlightStyle";

    /// <summary>
    ///     Setting key for scan highlight color.
    /// </summary>
    private const string SETTING_HIGHLIGHTCOLOR = "ScanningHighlightColor";

    /// <summary>
    ///     Setting key for pause scan after page change.
    /// </summary>
    private const string SETTING_SCANAFTERPAGECHANGE = "ScanAfterPage";

    /// <summary>
    ///     Setting key for pause scan after selection.
    /// </summary>
    private const string SETTING_SCANAFTERSELECTION = "ScanAfterSel";

    /// <summary>
    ///     Setting key for pause scan after speaking.
    /// </summary>
    private const string SETTING_SCANAFTERSPEAKING = "ScanAfterSpeak";

    /// <summary>
    ///     Setting key for scan button with no action.
    /// </summary>
    private const string SETTING_SCANBUTTONNOACTION = "ScanButtonNoAction";

    /// <summary>
    ///     Setting key for scan button with no label.
    /// </summary>
    private const string SETTING_SCANBUTTONNOLABEL = "ScanButtonNoLabel";

    /// <summary>
    ///     Setting key for scan message window.
    /// </summary>
    private const string SETTING_SCANMESSAGEWINDOW = "ScanMsgWnd";

    /// <summary>
    ///     Setting key for scan from last selection.
    /// </summary>
    private const string SETTING_SCANFROMLASTSELECTION = "ScanFromLast";

    /// <summary>
    ///     Default scan type.
    /// </summary>
    public const ScanType DEFAULT_SCANTYPE = ScanType.Autoscan;

    /// <summary>
    ///     Default scanning pattern.
    /// </summary>
    public const ScanPattern DEFAULT_PATTERN = ScanPattern.RowColumn;

    /// <summary>
    ///     Default menu layout.
    /// </summary>
    public const ScanMenuLayout DEFAULT_MENULAYOUT = ScanMenuLayout.Up;

    /// <summary>
    ///     Default post-pass action.
    /// </summary>
    public const PostPassAction DEFAULT_POSTPASSACTION = PostPassAction.Up;

    /// <summary>
    ///     Default scanning interval.
    /// </summary>
    public const int DEFAULT_SPEED = 1500;

    /// <summary>
    ///     Default pause time before starting scanning after a new page is loaded.
    /// </summary>
    public const int DEFAULT_TRANSITIONTIME = 2000;

    /// <summary>
    ///     Default number of scanning passes.
    /// </summary>
    public const int DEFAULT_NUMPASSES = 2;

    /// <summary>
    ///     Default zoom enabled.
    /// </summary>
    public const bool DEFAULT_ZOOM = false;

    /// <summary>
    ///     Default hold duration.
    /// </summary>
    public const int DEFAULT_HOLDTIME = 0;

    /// <summary>
    ///     Default release duration.
    /// </summary>
    public const int DEFAULT_RELEASETIME = 0;

    /// <summary>
    ///     Default scan after page change.
    /// </summary>
    public const bool DEFAULT_SCANAFTERPAGECHANGE = true;

    /// <summary>
    ///     Default scan after selection.
    /// </summary>
    public const bool DEFAULT_SCANAFTERSELECTION = true;

    /// <summary>
    ///     Default scan after speaking.
    /// </summary>
    public const bool DEFAULT_SCANAFTERSPEAKING = true;

    /// <summary>
    ///     Default scan button with no action.
    /// </summary>
    public const bool DEFAULT_SCANBUTTONNOACTION = true;

    /// <summary>
    ///     Default scan button with no label.
    /// </summary>
    public const bool DEFAULT_SCANBUTTONNOLABEL = true;

    /// <summary>
    ///     Default scan message window.
    /// </summary>
    public const bool DEFAULT_SCANMESSAGEWINDOW = true;

    /// <summary>
    ///     Default scan from last selection.
    /// </summary>
    public const bool DEFAULT_SCANFROMLASTSELECTION = false;

    /// <summary>
    ///     Reset value for certain variables.
    /// </summary>
    protected const int RESET_VAL = -1;

    /// <summary>
    ///     Scan type enumeration.
    /// </summary>
    public enum ScanType {
        Autoscan,
        TwoSwitch
    }

    /// <summary>
    ///     Possible pattern types.
    /// </summary>
    public enum ScanPattern {
        RowColumn,
        ColumnRow,
        Linear
    }

    /// <summary>
    ///     Defines the menu layout.
    /// </summary>
    public enum ScanMenuLayout {
        None,
        Up,
        Reset,
        Both
    }

    /// <summary>
    ///     Defines the post-pass action.
    /// </summary>
    public enum PostPassAction {
        Up,
        Reset,
        Stop
    }

    /// <summary>
    ///     Describes the highlighting state of the input method.
    /// </summary>
    public enum ScanningState {
        None,
        Groups,    // Highlighting groups.
        GroupItems, // Highlighting atoms w/in group.
        Item,       // Highlighting group.
        Select,     // Selecting current item.
        Menu,       // Highlighting menu group.
        MenuSelect  // Selecting menu item.
    }

    protected enum ScanningInput {
        Switch1Down,
        Switch1Up,
        Switch2Down,
        Switch2Up
    }

    /// <summary>
    ///     Describes a scan menu option.
    /// </summary>
    public enum ScanAction {
        Up,
        Reset,
        Cancel
    }

    /// <summary>
    ///     Describes a modeling item used in logic for scanning.
    /// </summary>
    protected class ScanModelItem {
        public int GroupIndex { get; set; }

        public int ItemIndex { get; set; }

        public IScreenModelItem ScreenItem { get; set; }

        public ScanModelItem(int groupIdx, int itemIdx, IScreenModelItem screenItem) {
            GroupIndex = groupIdx;
            ItemIndex = itemIdx;
            ScreenItem = screenItem;
        }
    }

    protected class ScanStateItem {
        public Atom TopScanAtom { get; set; }

        public ScanningState State { get; set; }

        public int GroupIndex { get; set; }

        public int ItemIndex { get; set; }

        public ScanStateItem(Atom topScanAtom, ScanningState state, int groupIndex, int itemIndex) {
            TopScanAtom = topScanAtom;
            State = state;
            GroupIndex = groupIndex;
            ItemIndex = itemIndex;
        }
    }

    public class ScanMenuItem {
        public ScanAction Action { get; set; }

        public string SpeakingText { get; set; }

        public ScanMenuItem(ScanAction action, string speakingText) {
            Action = action;
            SpeakingText = speakingText;
        }
    }

    /// <summary>
    ///     Groups scan items by page.
    /// </summary>
    private class PageScanItem {
        public readonly Page Page;
        public readonly List<ScanModelItem> ScanItemList;
        public int NumGroups;
        public bool ContainsTargets;

        public PageScanItem(Page page, int numItems) {
            Page = page;

            // A non-positive count falls back to a default-sized list.
            ScanItemList = numItems > 0
                ? new List<ScanModelItem>(numItems)
                : new List<ScanModelItem>();
        }
    }

    #region Members

    private int _holdTime;
    private bool _waitForRelease;
    private int _sw1Start;
    private int _sw2Start;

    protected IScreenModelItem[,] _scanModel;
    protected int _scanPassStart;
    protected int _levelDelayStart;
    protected ScanningState _scanState;
    protected ScanningState _prevMenuScanState;
    protected bool _menuFirst;
    protected bool _menuFirstPending;
    protected ScanMenuItem[] _scanMenu;
    protected int? _curMenuIdx;
    protected int _currMenuX;
    protected int _currMenuY;
    protected Atom _topScanAtom;
    protected IScreenModelItem _curItem;
    protected int _curGroupIndex;
    protected int _curItemIndex;
    protected int _curRowPass;
    protected int _curColPass;
    protected float _rangeStart = 0.05f;
    protected float _rangeEnd = 0.95f;
    protected ScanType _scanType;
    protected ScanPattern _initScanPattern;
    protected int _scanInterval;
    protected int _transitionTime;
    protected int _numPasses;
    protected bool _zoom;
    protected bool _speakCue;
    protected ScanMenuLayout _menuLayout = ScanMenuLayout.Up;
    protected PostPassAction _postPassAction;
    protected bool _scanAfterPageChange;
    protected bool _scanAfterSelection;
    protected bool _scanAfterSpeaking;
    protected bool _scanButtonNoAction;
    protected bool _scanButtonNoLabel;
    protected bool _scanMessageWindow;
    protected bool _scanFromLastSelection;
    protected Stack<ScanStateItem> _stateStack;
    protected IScanningHelper _scanningHelper;
    protected bool _waitForSwitch;
    private bool _constructed;
    private Rectangle _menuAtomRect;

    protected virtual int CurrentTick => Environment.TickCount;

    /// <summary>
    /// RESET_VAL (-1) marks these timers as idle. A real tick of -1 would read as idle too.
    /// </summary>
    private bool WaitingOnLevelDelay => ! (_levelDelayStart == RESET_VAL);
    private bool ScanInProgress => ! (_scanPassStart == RESET_VAL);

    #endregion Members

    public InputMethodScanning(IInputHandler inputHandler, Atom atom)
        : base (inputHandler, atom) {
        _type = InputMethodType.Scanning;
        Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
        Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;
        _scanPassStart = RESET_VAL;
        _levelDelayStart = RESET_VAL;
        _sw1Start = RESET_VAL;
        _sw2Start = RESET_VAL;
        _stateStack = new Stack<ScanStateItem>();

        ReloadSettings();

        _scanningHelper = ScanningHelperFactory.Create();

        _scanningHelper.OnScanAction += _scanningHelper_OnScanAction;

        METHODNAME = "InputMethodScanning";
        _constructed = true;
    }

    protected override void HighlightItem(IScreenModelItem item, bool highlight,
        bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false) {
        // A null item is ignored, so callers may pass a current item that has not been set yet.
        if (item == null) {
            return;
        }

        item.Zoomed = isZoomed;
        item.Highlighted = highlight;
        item.HighlightStyle = _highlightInfo.Style;
        item.HighlightColor = _highlightInfo.Color;

        base.HighlightItem(item, highlight, doHighlightEvent, isZoomed, suppressAudioCue);
    }

    public override void ReloadSettings() {
        _scanInterval = Settings.GetInteger(SETTING_SPEED, DEFAULT_SPEED);

        _transitionTime = Settings.GetInteger(SETTING_TRANSITIONTIME, DEFAULT_TRANSITIONTIME);

        ScanPattern newScanPattern =
            Settings.GetEnum(SETTING_PATTERN, ScanPattern.RowColumn);

        _numPasses = Settings.GetInteger(SETTING_NUMPASSES, DEFAULT_NUMPASSES);

        _zoom = Settings.GetBoolean(SETTING_ZOOM, DEFAULT_ZOOM);

        _scanType = Settings.GetEnum(SETTING_TYPE, DEFAULT_SCANTYPE);

        ScanMenuLayout menuLayout = Settings.GetEnum(SETTING_MENULAYOUT, DEFAULT_MENULAYOUT);
        bool enableBack = Settings.GetBoolean(SETTING_ENABLEBACK,
            menuLayout == ScanMenuLayout.Up || menuLayout == ScanMenuLayout.Both);

        bool enableReset = Settings.GetBoolean(SETTING_ENABLERESET,
            menuLayout == ScanMenuLayout.Reset || menuLayout == ScanMenuLayout.Both);

        // The enable flags override the layout. When they are not set, each flag defaults from the
        // layout, so the old layout setting still applies.
        _menuLayout = ToMenuLayout(enableBack, enableReset);

        _menuFirst = Settings.GetBoolean(SETTING_MENUFIRST, false);

        _postPassAction = Settings.GetEnum(SETTING_POSTPASSACTION, DEFAULT_POSTPASSACTION);

        _holdTime = Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME);

        _scanAfterPageChange =
            Settings.GetBoolean(SETTING_SCANAFTERPAGECHANGE, DEFAULT_SCANAFTERPAGECHANGE);

        _scanAfterSelection =
            Settings.GetBoolean(SETTING_SCANAFTERSELECTION, DEFAULT_SCANAFTERSELECTION);

        _scanAfterSpeaking =
            Settings.GetBoolean(SETTING_SCANAFTERSPEAKING, DEFAULT_SCANAFTERSPEAKING);

        _scanButtonNoAction =
            Settings.GetBoolean(SETTING_SCANBUTTONNOACTION, DEFAULT_SCANBUTTONNOACTION);

        _scanButtonNoLabel =
            Settings.GetBoolean(SETTING_SCANBUTTONNOLABEL, DEFAULT_SCANBUTTONNOLABEL);

        _scanMessageWindow =
            Settings.GetBoolean(SETTING_SCANMESSAGEWINDOW, DEFAULT_SCANMESSAGEWINDOW);

        _scanFromLastSelection =
            Settings.GetBoolean(SETTING_SCANFROMLASTSELECTION, DEFAULT_SCANFROMLASTSELECTION);

        if (_mainWindow?.AppMngr != null) {
            _speakCue = _mainWindow.AppMngr.SettingsCache.SpeakAudioCue;
        }

        if (_targetAtom is not null) {
            Settings.GetInteger(SETTING_SWITCH1KEY, 37);

            if (_scanType == ScanType.TwoSwitch) {
                Settings.GetInteger(SETTING_SWITCH2KEY, 39);
            }
        }

        base.ReloadSettings();

        // The pattern is applied last, after the base settings reload, so a reset caused by it
        // works with the new settings.
        ApplyScanPattern(newScanPattern);
    }

    internal void ApplyScanPattern(ScanPattern scanPattern) {
        // A pattern change triggers a reset, except during construction, when nothing has been
        // scanned yet.
        bool resetNeeded = scanPattern != _initScanPattern;

        _initScanPattern = scanPattern;

        if (resetNeeded && _constructed) {
            Reset();
        }
    }

    protected override void OnUpdate() {
        int curTick = CurrentTick;

        // With a hold time, presses only start timers, and this update loop fires the action once
        // the hold is reached. _waitForRelease blocks a second firing until the switch is
        // released.
        if (_holdTime > 0 && ! _waitForRelease) {
            // Ensure that the page has been built. (A short hold time can cause premature highlighting).
            if (_screenModel.Count == 0) {
                // MoveScanNext is also called so that there is a current highlight to fill while
                // the switch is held.
                BuildScanModel();
                MoveScanNext();
            }

            if (_sw1Start != RESET_VAL) {
                float elapsed = curTick - _sw1Start;

                if (curTick - _sw1Start >= _holdTime) {
                    _sw1Start = RESET_VAL;
                    _waitForRelease = true;
                    DePendingSelectAll();

                    // In Autoscan, a held switch 1 selects. In TwoSwitch, switch 1 steps and
                    // switch 2 selects.
                    if (_scanType == ScanType.Autoscan) {
                        DoSwitchAction();
                    } else {
                        MoveScanNext();
                    }

                    return;
                }

                var scanItemsToHighlight = new List<IScreenModelItem>();

                if (_scanState == ScanningState.Groups) {
                    scanItemsToHighlight.AddRange(GetGroupItems(_curGroupIndex));
                } else if (_curItem != null) {
                    scanItemsToHighlight.Add(_curItem);
                }

                // This is the hold progress in percent, for example 750 ms of a 1500 ms hold gives
                // 50. In TwoSwitch, switch 1 shows it counting down from 100.
                int percent = (int)(elapsed / _holdTime * 100);

                if (_scanType == ScanType.TwoSwitch) {
                    percent = 100 - percent;
                }

                foreach (IScreenModelItem item in scanItemsToHighlight) {
                    if (item != null) {
                        item.HighlightColor = HighlightInfo.Color;
                        item.PendingSelectionPercentage = percent;
                    }
                }

                return;
            }

            if (_sw2Start != RESET_VAL) {
                float elapsed = curTick - _sw2Start;

                if (elapsed >= _holdTime) {
                    _sw2Start = RESET_VAL;
                    _waitForRelease = true;
                    DePendingSelectAll();
                    DoSwitchAction();
                    return;
                }

                var scanItemsToHighlight = new List<IScreenModelItem>();

                if (_scanState == ScanningState.Groups) {
                    scanItemsToHighlight.AddRange(GetGroupItems(_curGroupIndex));
                } else if (_curItem != null) {
                    scanItemsToHighlight.Add(_curItem);
                }

                int percent = (int)(elapsed / _holdTime * 100);

                foreach (IScreenModelItem item in scanItemsToHighlight) {
                    if (item != null) {
                        item.HighlightColor = HighlightInfo.Color;
                        item.PendingSelectionPercentage = percent;
                    }
                }

                return;
            }
        }

        // no scanning needed for 2 button scan
        if (_scanType != ScanType.Autoscan) {
            return;
        }

        bool curTickRequired = false;

        // If delay is required...
        if (WaitingOnLevelDelay) {
            if (! LevelDelayElapsed(curTick)) {
                return;
            }

            _levelDelayStart = RESET_VAL;
            // When a level delay ends, the next highlight comes at once instead of waiting a
            // further scan interval.
            curTickRequired = true;
        }

        if (! curTickRequired) {
            if (! ScanInProgress) {
                return;
            }

            if (curTick - _scanPassStart < _scanInterval) {
                return;
            }
        }

        // The tick is read again rather than reusing curTick, so the interval counts from now.
        _scanPassStart = CurrentTick;

        // Ensure that the page has been built. (A short scan interval can cause premature
        // highlighting).
        if (_screenModel.Count == 0) {
            BuildScanModel();
        }

        MoveScanNext();
    }

    public override void Reset(ScreenModelFlags flags) {
        Reset(null, flags);
    }

    private void Reset(IScreenModelItem startItem) {
        Reset(startItem, _modelFlags);
    }

    /// <summary>
    /// When startItem is null, this is a full reset to the top level that reseeds the stack.
    /// Otherwise it descends into startItem's atom, which must be _curItem, because
    /// _curItem.TargetAtom is read before _curItem is cleared.
    /// </summary>
    private void Reset(IScreenModelItem startItem, ScreenModelFlags flags) {
        bool resetFully = startItem == null;

        base.Reset(flags);

        if (resetFully) {
            _stateStack.Clear();
            _topScanAtom = null;
        } else {
            // The caller passes _curItem as startItem, so this reads the group being entered.
            _topScanAtom = _curItem.TargetAtom;
        }

        ShowMenu(false);

        if (resetFully) {
            // The root state is pushed after the menu is closed, so the stack always holds at
            // least this entry. ShouldShowMenu and BuildMenu rely on that count.
            PushState();
        }

        _scanModel = null;
        _curItem = null;
        _curRowPass = 0;
        _curColPass = 0;
        _curGroupIndex = -1;
        _curItemIndex = -1;
        _currMenuX = 0;
        _currMenuY = 0;
        // The pass timer restarts here, so after a reset autoscan waits a full interval before the
        // first highlight.
        _scanPassStart = CurrentTick;
        _sw1Start = RESET_VAL;
        _sw2Start = RESET_VAL;
        _waitForSwitch = false;
        // A descent marks the new level for menu-first. A full reset does not.
        _menuFirstPending = ! resetFully;

        ResetScanState();

        if (! resetFully) {
            // Build the scan model for child items.
            BuildScanModel();
        }
    }

    #region Input Actions

    public override void OnSysButtonDown(SysButton eBtn) {
        switch (eBtn) {
            case SysButton.ScanSelect1:
            case SysButton.DeviceSwitch1:
                OnSwitch(ScanningInput.Switch1Down);
                break;

            case SysButton.ScanSelect2:
            case SysButton.DeviceSwitch2:
                OnSwitch(ScanningInput.Switch2Down);
                break;

            default:
                base.OnSysButtonDown(eBtn);
                break;
        }
    }

    public override void OnSysButtonUp(SysButton eBtn) {
        switch (eBtn) {
            case SysButton.ScanSelect1:
            case SysButton.DeviceSwitch1:
                OnSwitch(ScanningInput.Switch1Up);
                break;

            case SysButton.ScanSelect2:
            case SysButton.DeviceSwitch2:
                OnSwitch(ScanningInput.Switch2Up);
                break;

            default:
                base.OnSysButtonUp(eBtn);
                break;
        }
    }

    public override void OnMouseUp(MouseEventArgs e) {
        Reset();
        base.OnMouseUp(e);
    }

    #endregion Input Actions

    protected void OnSwitch(ScanningInput inputType) {
        Log($"OnSwitch(): input type is {inputType}.");

        // After a Stop post-pass, the first switch event only clears the wait flag and does
        // nothing else.
        if (_waitForSwitch) {
            _waitForSwitch = false;
            return;
        }

        if (_holdTime > 0) {
            // Repeated down events while the switch is held do not restart the timer.
            if (inputType == ScanningInput.Switch1Down && _sw1Start == -1) {
                _sw1Start = CurrentTick;
            }

            // Releasing before the hold time ends cancels the pending action.
            if (inputType == ScanningInput.Switch1Up) {
                _sw1Start = RESET_VAL;
                _waitForRelease = false;
                return;
            }

            if (inputType == ScanningInput.Switch2Down && _sw2Start == RESET_VAL) {
                _sw2Start = CurrentTick;
                return;
            }

            if (inputType == ScanningInput.Switch2Up) {
                _sw2Start = RESET_VAL;
                _waitForRelease = false;
            }

            return;
        }

        // Do not model if we are doing two switch scanning. We will establish the model
        // here on first button click
        if (_scanType == ScanType.TwoSwitch) {
            if (_screenModel.Count == 0) {
                // avoid double switch action
                if (inputType == ScanningInput.Switch2Up) {
                    return;
                }

                BuildScanModel();

                if (_screenModel.Count == 0) {
                    return;
                }
            }

            // In TwoSwitch, switch 1 only steps. Switch 2 goes on below and selects.
            switch (inputType) {
                case ScanningInput.Switch1Down:
                    MoveScanNext();
                    return;
            }
        }

        if (_screenModel.Count == 0) {
            return;
        }

        switch (inputType) {
            case ScanningInput.Switch1Down:
                DoSwitchAction();
                break;

            case ScanningInput.Switch2Down:
                // only used for 2 switch, it may involve a bit of study, but for two switch you want the
                // SW2 action to be a selection, no matter what it's pointing at, if it's hilighting a group,
                // i.e. we want a selection to take place and not to take what would be the next logical step
                // if the 2 switch action was not there
                if (_scanType == ScanType.TwoSwitch) {
                    DoSwitchAction();
                }
                break;
        }
    }

    /// <summary>
    /// This advances one level. Leaving Select or MenuSelect acts on the item, states with no next
    /// step reset, and any other state pushes the current level and starts scanning the deeper one.
    /// </summary>
    private void DoSwitchAction() {
        ScanningState nextState = GetNextState();

        switch (nextState) {
            case ScanningState.None:
                Reset();
                break;

            case ScanningState.Select:
                SelectCurrent(true);
                break;

            case ScanningState.MenuSelect:
                SelectCurMenuItem();
                break;

            default:
                PushState();
                _scanState = nextState;

                _scanPassStart = RESET_VAL;
                _sw1Start = RESET_VAL;
                _sw2Start = RESET_VAL;
                _menuFirstPending = true;
                MoveScanNext();
                // The level delay starts after the first highlight of the new level, giving the
                // user time before autoscan moves on.
                _levelDelayStart = CurrentTick;

                break;
        }
    }

    protected void SelectCurrent(bool pushState) {
        if (_curItem == null) {
            return;
        }

        // It is possible for the current item to be deleted as the result of picking calls,
        // as part of tearing down the old page in preparation for switching to a new page.
        // In this case, just reset instead of continuing to scan.

        if (_curItem.TargetAtom is null) {
            Reset();
            return;
        }

        // If this is a group, simply push state and continue.  Otherwise, do selection.

        if ((_curItem.Flags & ScreenModelItemFlags.IsGroup) != 0) {
            if (pushState) {
                PushState();
            }

            // A group is entered by resetting into it with the group as the start item. This
            // builds that group's own model.
            Reset(_curItem);
            MoveScanNext();
            _levelDelayStart = CurrentTick;
        } else {
            Rectangle bb = _curItem.BoundingBox;
            // The selection is sent as a left click at the centre of the item, for example the box
            // (10,20,40,30) gives the point (30,35).
            int x = bb.X + bb.Width / 2;
            int y = bb.Y + bb.Height / 2;

            DoSelection(_curItem, new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
        }
    }

    protected void MoveScanNext() {
        // The model is copied to a local, so a rebuild during picking cannot swap the array in the
        // middle of a pass.
        IScreenModelItem[,] scanModelLocal = _scanModel;

        if (scanModelLocal == null) {
            return;
        }

        // For this pass, disable automatic OnUpdate() of item highlighting
        // so that it's not cleared during the process (we take care of it at the
        // end of this method).

        if (_waitForSwitch) {
            return;
        }

        AutoUpdateHighlight = false;
        Log("MoveScanNext(): begun. ScanState==" + _scanState.ToString());

        IScreenModelItem firstHighlightedItem = null;

        if (_curItem != null) {
            if (_curItem.TargetAtom is not null) {
                _menuAtomRect = _curItem.TargetAtom.ScreenRect;
            } else {
                _menuAtomRect.Width = 0;
            }

            HighlightItem(_curItem, false, true);
            _curItem = null;
        }

        UnhighlightAll();
        DePendingSelectAll();

        // The menu is served before any items, and stays until its entries run out.
        if (MoveMenuNext()) {
            AutoUpdateHighlight = true; // turn back on for next pass
            return;
        }

        if (TryShowMenuFirst(scanModelLocal)) {
            AutoUpdateHighlight = true; // turn back on for next pass
            return;
        }

        // A model with one multi-item group skips the group pass and scans that group's items
        // directly.
        if (_scanState == ScanningState.Groups && scanModelLocal.GetUpperBound(0) == 0 &&
            GetNumGroupItems(scanModelLocal, 0) > 1) {
            // If there's only one group with more than one item, skip adding an extra episode
            // for scanning over the single group.

            _curGroupIndex = 0;
            _scanState = ScanningState.GroupItems;
        }

        switch (_scanState) {
            case ScanningState.Groups: {
                if (! UpdateScanLocation(ref _curRowPass, ref _curGroupIndex,
                    scanModelLocal.GetUpperBound(0))) {
                    AutoUpdateHighlight = true; // turn back on for next pass
                    Log("MoveScanNext(): exited due to no group scan location update.");
                    return;
                }

                int groupIdx = _curGroupIndex;
                int numItems = GetNumGroupItems(scanModelLocal, groupIdx);

                Log("MoveScanNext(): number of items in group " + groupIdx + " is "
                    + numItems);

                // highlight current location
                for (int i = 0; i < numItems; i++) {
                    IScreenModelItem item = scanModelLocal[groupIdx, i];

                    if (item == null) {
                        Log("MoveScanNext(): broke group scan due to null item.");
                        break;
                    }

                    firstHighlightedItem = item;

                    // if there's only one item in the group, then consider it to be
                    // the current item, rather than the current group.  This avoids
                    // "false" grouping situations, where we introduce an extra
                    // group step that would be non-transparent to the user.
                    if (numItems == 1) {
                        Log("MoveScanNext(): only one item in current group.");
                        _curItem = item;
                    }

                    // zoom only first item in multi-item group
                    bool shouldZoom = i == 0 && _zoom;
                    // Later items in the group suppress the audio cue, so a group is announced
                    // once.
                    bool isInactiveGroup = i > 0;
                    HighlightItem(item, true, true, shouldZoom, isInactiveGroup);
                }

                break;
            }

            case ScanningState.GroupItems: {
                int scanGroupIdx = _curGroupIndex;
                int numGroupItems = GetNumGroupItems(scanModelLocal, scanGroupIdx);

                if (numGroupItems <= 0) {
                    AutoUpdateHighlight = true; // turn back on for next pass
                    Log("MoveScanNext(): exited due to no items.");
                    return;
                }

                if (! UpdateScanLocation(ref _curColPass, ref _curItemIndex,
                    numGroupItems - 1)) {
                    AutoUpdateHighlight = true; // turn back on for next pass
                    Log("MoveScanNext(): exited due to nothing to update.");
                    return;
                }

                // make sure our current item index is within the group's set of items;
                // it could be reset if a new page loaded (via picking) while we're
                // waiting for a delay timeout.
                int scanItemIdx = _curItemIndex;

                if (scanItemIdx < 0 || scanItemIdx >= numGroupItems) {
                    AutoUpdateHighlight = true; // turn back on for next pass
                    Log("MoveScanNext(): exited due to the scan location being reset.");
                    return;
                }

                IScreenModelItem currentItem = scanModelLocal[scanGroupIdx, scanItemIdx];

                if (currentItem == null) {
                    AutoUpdateHighlight = true; // turn back on for next pass
                    Log("MoveScanNext(): exited due to no group_item.");
                    return;
                }

                _curItem = currentItem;
                firstHighlightedItem = currentItem;

                if (numGroupItems > 1) {
                    Log($"MoveScanNext(): in group items for group {scanGroupIdx}, highlighting item with index {scanItemIdx}.");
                    HighlightItem(currentItem, true, true, _zoom);
                } else {
                    // only one item, so it must be the current item...no need
                    // to make recursive call to move scan next, unless it's a group,
                    // in which case the same call is made during select current
                    AutoUpdateHighlight = true; // turn back on for next pass
                    // A group with one item is selected at once. If it is itself a group,
                    // SelectCurrent descends and moves the scan.
                    SelectCurrent(false);
                }

                break;
            }
            default:
                Log("MoveScanNext(): calling Reset() because something went wrong.");
                Reset();
                break;
        }

        // The next menu is placed at the first item highlighted in this pass.
        if (firstHighlightedItem != null) {
            _currMenuX = firstHighlightedItem.BoundingBox.X;
            _currMenuY = firstHighlightedItem.BoundingBox.Y;
        }

        AutoUpdateHighlight = true; // turn back on for next pass
        Log("MoveScanNext(): completed.");
    }

    private void DePendingSelectAll() {
        if (_screenModel.Count > 0) {
            lock (_screenModelLock) {
                foreach (IScreenModelItem item in _screenModel) {
                    item.PendingSelectionPercentage = 0;
                }
            }
        }
    }

    internal bool LevelDelayElapsed(int curTick) {
        // The tick values are ints and wrap. The subtraction still gives the correct elapsed time
        // across one wrap.
        return curTick - _levelDelayStart >= _transitionTime;
    }

    /// <summary>
    /// This advances the index and wraps to 0 at the end, counting one finished pass per wrap. It
    /// returns false when the caller should stop highlighting, either because the passes ran out or
    /// because the menu took over.
    /// </summary>
    internal bool UpdateScanLocation(ref int curPass, ref int curLocIdx, int maxLocIdx) {
        ++curLocIdx;

        // If we're still within the constraints, return true to highlight new location
        if (curLocIdx <= maxLocIdx) {
            return true;
        }

        // otherwise, reset to zero and update the pass counter
        curLocIdx = 0;
        ++curPass;

        // if out of passes, do end of pass action and return false
        if (_numPasses > 0 && curPass > _numPasses - 1) {
            // Going up needs a saved level above the root. Otherwise the scan resets even when the
            // setting is Up.
            if (_postPassAction == PostPassAction.Up && _stateStack.Count > 1) {
                PopState();
            } else {
                Reset();
            }

            // Wait for user input, since a final highlighted item may be ambiguous.
            if (_postPassAction == PostPassAction.Stop) {
                _waitForSwitch = true;
            }

            return false;
        }

        if (ShouldShowMenu()) {
            // RESET_VAL makes the next pass start at index 0 once the menu closes, because the
            // index is incremented before use.
            curLocIdx = RESET_VAL;
            ShowMenu(true);
            return false;
        }

        return true;
    }

    protected void ResetScanState() {
        _scanState = ScanningState.Groups;
    }

    protected ScanningState GetNextState() {
        switch (_scanState) {
            case ScanningState.None:
                return ScanningState.Groups;

            case ScanningState.Groups:
                return ScanningState.GroupItems;

            case ScanningState.GroupItems:
                return ScanningState.Select;

            case ScanningState.Menu:
                return ScanningState.MenuSelect;

            default:
                return ScanningState.None;
        }
    }

    internal static ScanMenuLayout ToMenuLayout(bool enableBack, bool enableReset) {
        if (enableBack && enableReset) {
            return ScanMenuLayout.Both;
        }

        if (enableBack) {
            return ScanMenuLayout.Up;
        }

        if (enableReset) {
            return ScanMenuLayout.Reset;
        }

        return ScanMenuLayout.None;
    }

    /// <summary>
    /// Menu-first is tried once per new scan level. The pending flag is cleared before any check,
    /// so a later pass on the same level scans items normally.
    /// </summary>
    internal bool TryShowMenuFirst(IScreenModelItem[,] scanModel) {
        if (! _menuFirstPending) {
            return false;
        }

        // Mark as attempted so new states are not given menu-first treatment.
        _menuFirstPending = false;

        if (! _menuFirst || ! ShouldShowMenu()) {
            return false;
        }

        int groupIndex = _scanState == ScanningState.GroupItems ? _curGroupIndex : 0;

        if (groupIndex < 0 || groupIndex > scanModel.GetUpperBound(0)) {
            return false;
        }

        // In GroupItems, a group with a single item is selected straight away, so showing the menu
        // first would only get in the way.
        bool hasWork = _scanState != ScanningState.GroupItems ||
                       GetNumGroupItems(scanModel, groupIndex) > 1;

        if (! hasWork) {
            return false;
        }

        IScreenModelItem firstItem = scanModel[groupIndex, 0];

        if (firstItem != null) {
            _currMenuX = firstItem.BoundingBox.X;
            _currMenuY = firstItem.BoundingBox.Y;
        }

        // Display the menu before scanning begins.
        ShowMenu(true);

        // ShowMenu can build an empty menu. In that case the state is restored and normal scanning
        // goes on.
        if (_scanState == ScanningState.Menu && _curMenuIdx.HasValue) {
            return true;
        }

        // Fall back to normal scanning.
        ShowMenu(false);
        return false;
    }

    private bool ShouldShowMenu() {
        // The menu is shown for drag targets at any depth. Otherwise it needs a layout and at
        // least one pushed level beyond the root entry.
        return _menuLayout != ScanMenuLayout.None && _stateStack.Count > 1 ||
               (_modelFlags & ScreenModelFlags.DragTarget) != 0;
    }

    #region Scan State Stack Methods

    internal void PushState() {
        _stateStack.Push(new ScanStateItem(_topScanAtom, _scanState, _curGroupIndex,
            _curItemIndex));
    }

    /// <summary>
    /// This restores the saved level and clears the model, so the next update rebuilds it from the
    /// restored top atom.
    /// </summary>
    private void PopState() {
        ShowMenu(false);
        ClearScreenModel();
        _scanModel = null;
        _curItem = null;
        _curRowPass = 0;
        _curColPass = 0;
        _currMenuX = 0;
        _currMenuY = 0;

        ScanStateItem item = _stateStack.Pop();

        _curGroupIndex = item.GroupIndex;
        _curItemIndex = item.ItemIndex;
        _scanState = item.State;
        _topScanAtom = item.TopScanAtom;

        // go to previous scanning episode
        switch (_scanState) {
            case ScanningState.GroupItems:

                // To counter existing increment per scanning pass, back group item
                // up, but not before zero.
                _curItemIndex = Math.Max(item.ItemIndex, 0) - 1;
                break;

            case ScanningState.Groups:

                // To counter existing increment per scanning pass, back group back,
                // but not before zero.
                _curGroupIndex = Math.Max(item.GroupIndex, 0) - 1;
                break;

            case ScanningState.Item:
                _curItemIndex = RESET_VAL;
                _curGroupIndex = RESET_VAL;
                break;
        }

        _scanPassStart = CurrentTick;
        _sw1Start = RESET_VAL;
        _sw2Start = RESET_VAL;
        _menuFirstPending = true;
    }

    #endregion Scan State Stack Methods

    private void ShowMenu(bool show) {
        if (show) {
            BuildMenu();

            // The state before the menu is stored so that closing the menu returns to it. Closing
            // without a prior open restores whatever state was last stored.
            _prevMenuScanState = _scanState;
            _scanState = ScanningState.Menu;
            _curMenuIdx = null;

            _scanningHelper?.ShowMenu(new List<ScanMenuItem>(_scanMenu), _currMenuX,
                _currMenuY);

            MoveMenuNext();
        } else {
            _curMenuIdx = null;
            _scanState = _prevMenuScanState;

            _scanningHelper?.ShowMenu(null, 0, 0);
        }
    }

    private void BuildMenu() {
        if (_scanningHelper == null) {
            return;
        }

        int numMenuItems = 0;

        // check for drag
        if ((_modelFlags & ScreenModelFlags.DragTarget) != 0) {
            numMenuItems++;
        }

        ScanMenuLayout layout = _menuLayout;

        // At the root there is nothing to go up or reset to. One level down, Up and Reset would do
        // the same thing, so Both is reduced to Up.
        if (_stateStack.Count <= 1) {
            layout = ScanMenuLayout.None;
        }
        else if (_stateStack.Count <= 2 && layout == ScanMenuLayout.Both) {
            layout = ScanMenuLayout.Up;
        }

        if (layout == ScanMenuLayout.Both) {
            numMenuItems += 2;
        } else if (layout != ScanMenuLayout.None) {
            numMenuItems++;
        }

        _scanMenu = null;

        if (numMenuItems <= 0) {
            return;
        }

        _scanMenu = new ScanMenuItem[numMenuItems];

        // The count is first used to size the array, then reused as the write cursor. The order
        // is: Cancel, then Up, then Reset.
        numMenuItems = 0;

        if ((_modelFlags & ScreenModelFlags.DragTarget) != 0) {
            _scanMenu[numMenuItems++] = _scanningHelper.GetMenuItem(ScanAction.Cancel);
        }

        if (layout == ScanMenuLayout.Both || layout == ScanMenuLayout.Up) {
            _scanMenu[numMenuItems++] = _scanningHelper.GetMenuItem(ScanAction.Up);
        }

        if (layout == ScanMenuLayout.Both || layout == ScanMenuLayout.Reset) {
            _scanMenu[numMenuItems] = _scanningHelper.GetMenuItem(ScanAction.Reset);
        }
    }

    /// <summary>
    /// Returns true while the menu owns this pass. Going past the last entry closes the menu and
    /// returns false, so the same call continues with item scanning.
    /// </summary>
    private bool MoveMenuNext() {
        if (_scanState != ScanningState.Menu || _scanMenu == null) {
            return false;
        }

        if (_curMenuIdx != null) {
            _scanningHelper?.HighlightMenuItem(_scanMenu[(int)_curMenuIdx], false,
                _highlightInfo.Style, _highlightInfo.Color, _zoom);
        }

        if (_curMenuIdx == null) {
            _curMenuIdx = 0;
        } else {
            _curMenuIdx++;

            if (_curMenuIdx >= _scanMenu.Length) {
                _curMenuIdx = null;
                ShowMenu(false);
                return false;
            }
        }

        if (_speakCue) {
            SpeakMenuItem(_scanMenu[(int)_curMenuIdx]);
        }

        UpdateScreen();

        if (_curMenuIdx != null) {
            _scanningHelper?.HighlightMenuItem(_scanMenu[(int)_curMenuIdx], true,
                _highlightInfo.Style, _highlightInfo.Color, _zoom);
        }

        return true;
    }

    private void _scanningHelper_OnScanAction(ScanAction action) {
        TakeMenuAction(action);
    }

    private void TakeMenuAction(ScanAction action) {
        switch (action) {
            case ScanAction.Up:
                PopState();
                break;

            case ScanAction.Reset:
                Reset();
                break;

            case ScanAction.Cancel:
                // '!Cancel' has been chosen via the drag-and-drop menu.
                base.OnSelect(OnSelectType.Cancel, null, 0, null);
                break;
        }
    }

    /// <summary>
    /// If nothing is highlighted in the menu, selecting falls back to a full reset.
    /// </summary>
    private void SelectCurMenuItem() {
        if (_curMenuIdx == null || _scanMenu == null) {
            Reset();
            return;
        }

        _currMenuX = 0;
        _currMenuY = 0;

        ScanMenuItem item = _scanMenu[(int)_curMenuIdx];

        if (item != null) {
            TakeMenuAction(item.Action);
        }
    }

    private void SpeakMenuItem(ScanMenuItem menuItem) {
        if (menuItem == null) {
            return;
        }

        _mainWindow.SoundManager.SpeakAudioCue(menuItem.SpeakingText);
    }

    private void BuildScanModel() {
        ScanPattern pattern = _initScanPattern;
        Atom scanAtom = _topScanAtom;
        bool useChildren = true;
        bool isGlobalScanning = false;

        // With no top atom the whole main window is scanned, which turns on the per-page handling
        // below.
        if (scanAtom is null) {
            // When current scanning model is empty, attempt to rebuild from main window.
            // Let scanning happen in global mode.
            scanAtom = _mainWindow;
            isGlobalScanning = true;

            if (scanAtom is null) {
                return;
            }
        }

        else if (scanAtom.GroupScanType == GroupScanType.Custom) {
            pattern = ScanPattern.Linear;
        }

        RebuildScreenModel(scanAtom, useChildren, _modelFlags);

        IScreenModelItem[] screenModel;

        lock (_screenModelLock) {
            screenModel = _screenModel.ToArray();
        }

        if (screenModel.Length == 0) {
            // Return gracefully if model is empty.
            return;
        }

        bool handleMultiplePages = false, foundCustomGroupScanPage = false;

        var pageScanItems = new List<PageScanItem>(10);
        Page prevPage = null;

        if (isGlobalScanning) {
            foreach (IScreenModelItem item in screenModel) {
                Page page = item.TargetAtom?.PageOf();

                if (! ReferenceEquals(page, prevPage)) {
                    if (prevPage is not null) {
                        // Found a second page.
                        handleMultiplePages = true;
                    }

                    if (page?.GroupScanType == GroupScanType.Custom) {
                        // Found a page with a custom group scan type.
                        foundCustomGroupScanPage = true;
                    }

                    prevPage = page;
                }
            }
        }

        // The pages are split only when global scanning finds two or more pages and at least one
        // of them uses custom group scanning. Every custom page gets its own bucket, while all
        // non-custom pages share a single bucket.
        if (isGlobalScanning && handleMultiplePages && foundCustomGroupScanPage) {
            PageScanItem customPageScanItem = null, regularPageScanItem = null;
            prevPage = null;

            foreach (IScreenModelItem item in screenModel) {
                Atom targetAtom = item.TargetAtom;
                // This dereferences TargetAtom without a null check, unlike the page scan loop
                // above.
                Page page = targetAtom.PageOf();

                if (customPageScanItem == null || ! ReferenceEquals(page, prevPage)) {
                    // Create a new PageScanItem to start a new group for this page.

                    if (page?.GroupScanType == GroupScanType.Custom) {
                        customPageScanItem = new PageScanItem(page, 0);
                        pageScanItems.Add(customPageScanItem);
                    } else {
                        // GroupScanType is not Custom.  Use Scan Pattern.
                        if (regularPageScanItem == null) {
                            regularPageScanItem = new PageScanItem(page, 0);
                            pageScanItems.Add(regularPageScanItem);
                        }

                        customPageScanItem = regularPageScanItem;
                    }

                    prevPage = page;
                }

                if (customPageScanItem != null) {
                    if ((item.Flags & ScreenModelItemFlags.IsTarget) != 0) {
                        customPageScanItem.ContainsTargets = true;
                    }

                    customPageScanItem.ScanItemList.Add(
                        new ScanModelItem(RESET_VAL, RESET_VAL, item));
                }
            }
        } else {
            // The single-bucket path takes its page from the first item only.
            Page scanPage = screenModel[0].TargetAtom.PageOf();

            pageScanItems.Add(new PageScanItem(scanPage, screenModel.Length));
            PageScanItem pageScanItem = pageScanItems[0];

            foreach (IScreenModelItem item in screenModel) {
                if ((item.Flags & ScreenModelItemFlags.IsTarget) != 0) {
                    pageScanItem.ContainsTargets = true;
                }

                pageScanItem.ScanItemList.Add(new ScanModelItem(RESET_VAL, RESET_VAL, item));
            }
        }

        int total = 0;
        int maxGroupItems = 0;

        foreach (PageScanItem pageScanItem in pageScanItems) {
            List<ScanModelItem> scanItemList = pageScanItem.ScanItemList;

            // A bucket that contains targets always uses the configured pattern, even on a custom
            // page.
            if (pageScanItem.ContainsTargets) {
                pattern = _initScanPattern;
            } else if (isGlobalScanning) {
                // If this isn't a custom page, then we're global scanning, and we need
                // to specifically look for the Custom group type.
                if (pageScanItem.Page is not null &&
                    pageScanItem.Page.GroupScanType == GroupScanType.Custom) {
                    pattern = ScanPattern.Linear;
                } else {
                    pattern = _initScanPattern;
                }
            }

            switch (pattern) {
                case ScanPattern.ColumnRow:
                    scanItemList.Sort(SortTLTR);
                    break;

                case ScanPattern.RowColumn:
                    scanItemList.Sort(SortTLBR);
                    break;

                case ScanPattern.Linear:
                    scanItemList.Sort(SortLinear);
                    break;
            }

            // In linear mode each item forms its own group of one item. The Groups pass then
            // promotes each item straight to current, because numItems is 1.
            if (pattern == ScanPattern.Linear) {
                int grpId = 0;

                foreach (ScanModelItem item in scanItemList) {
                    item.GroupIndex = grpId++;
                    item.ItemIndex = 0;
                }
            } else {
                // Groups are formed by position: the first sorted item seeds group 0 and each
                // recursive call seeds the next group from the first item left unassigned.
                FindWithinThreshold(scanItemList, scanItemList[0], 0,
                    pattern == ScanPattern.ColumnRow);
            }

            pageScanItem.NumGroups = GetMaxGroups(scanItemList);

            int numGroupItems = GetMaxGroupItems(scanItemList);

            total += pageScanItem.NumGroups;

            if (numGroupItems > maxGroupItems) {
                maxGroupItems = numGroupItems;
            }
        }

        // The model is a rectangle of groups by the widest group. Shorter groups are padded with
        // null slots, and GetNumGroupItems stops counting at the first null.
        _scanModel = new IScreenModelItem[total, maxGroupItems];

        // Add items to arrays now
        int curPageOffset = 0;

        foreach (PageScanItem pageScanItem in pageScanItems) {
            foreach (ScanModelItem scanItem in pageScanItem.ScanItemList) {
                // The group indexes of each page start at 0, so the page offset puts the groups of
                // later pages after those of earlier pages. For example, pages with 3 and 2 groups
                // fill rows 0-2 and 3-4.
                _scanModel[curPageOffset + scanItem.GroupIndex, scanItem.ItemIndex] =
                    scanItem.ScreenItem;
            }

            curPageOffset += pageScanItem.NumGroups;
        }
    }

    private void FindWithinThreshold(List<ScanModelItem> scanItemList, ScanModelItem item,
        int group, bool byCol) {
        if (item == null || scanItemList == null) {
            return;
        }

        item.GroupIndex = group;
        Rectangle box = item.ScreenItem.BoundingBox;
        // For column grouping the band is taken on the X axis, for rows on the Y axis. The names
        // miny and maxy hold the start and the extent along that axis.
        float miny = byCol ? box.X : box.Y, maxy = byCol ? box.Width : box.Height;
        // The band covers the middle 90% of the seed item, so neighbours that only touch its edges
        // are not pulled in. For example, Y=100 and Height=40 give a band from 102 to 138.
        int start = (int)(miny + maxy * _rangeStart), end = (int)(miny + maxy * _rangeEnd);

        foreach (ScanModelItem curItem in scanItemList) {
            if (curItem.GroupIndex == RESET_VAL) {
                Rectangle curBox = curItem.ScreenItem.BoundingBox;

                Rectangle intRect = byCol
                    ? new Rectangle(start, curBox.Y, end - start, curBox.Height)
                    : new Rectangle(curBox.X, start, curBox.Width, end - start);

                // An unassigned item joins the group when any part of it overlaps the seed's band.
                if (! Rectangle.Intersect(curBox, intRect).IsEmpty) {
                    curItem.GroupIndex = group;
                }
            }
        }

        // exclude everything outside of the current end boundary
        int i;

        for (i = 0; i < scanItemList.Count; i++) {
            ScanModelItem intItem = scanItemList[i];

            if (intItem.GroupIndex == group) {
                int curEnd = byCol
                    ? intItem.ScreenItem.BoundingBox.X +
                      intItem.ScreenItem.BoundingBox.Width
                    : intItem.ScreenItem.BoundingBox.Y +
                      intItem.ScreenItem.BoundingBox.Height;

                for (int j = 0; j < scanItemList.Count; j++) {
                    ScanModelItem jItem = scanItemList[j];

                    if (jItem.GroupIndex == group && jItem != intItem) {
                        int start2 = byCol
                            ? jItem.ScreenItem.BoundingBox.X
                            : jItem.ScreenItem.BoundingBox.Y;

                        // An item that starts at or after another member's far edge lies beyond
                        // that member. It is released back to unassigned, so a tall item cannot
                        // chain a later row into this group.
                        if (start2 >= curEnd) {
                            scanItemList[j].GroupIndex = RESET_VAL;
                        }
                    }
                }
            }
        }

        //exclude anything in my grp that fell in another grps boundary
        for (i = 0; i < scanItemList.Count; i++) {
            ScanModelItem intItem = scanItemList[i];

            if (intItem.GroupIndex == group) {
                Rectangle intRect = intItem.ScreenItem.BoundingBox;

                for (int j = 0; j < scanItemList.Count; j++) {
                    ScanModelItem jItem = scanItemList[j];

                    // An item whose box lies fully inside another member's box is released, so
                    // nested boxes do not share a group.
                    if (jItem.GroupIndex == group && jItem != intItem &&
                        intRect.Contains(jItem.ScreenItem.BoundingBox)) {
                        jItem.GroupIndex = RESET_VAL;
                    }
                }
            }
        }

        // reset the item indexes
        var curGrpItemList = new List<ScanModelItem>();

        foreach (ScanModelItem curGrpItem in scanItemList) {
            if (curGrpItem.GroupIndex == group) {
                curGrpItemList.Add(curGrpItem);
            }
        }

        if (curGrpItemList.Count > 0) {
            // Members are numbered along the cross axis, left to right for rows and top to bottom
            // for columns. These numbers become the column indexes in _scanModel.
            curGrpItemList.Sort((item1, item2) => {
                int val1 = byCol
                    ? item1.ScreenItem.BoundingBox.Y
                    : item1.ScreenItem.BoundingBox.X;

                int val2 = byCol
                    ? item2.ScreenItem.BoundingBox.Y
                    : item2.ScreenItem.BoundingBox.X;

                return val1 - val2;
            });

            for (i = 0; i < curGrpItemList.Count; i++) {
                curGrpItemList[i].ItemIndex = i;
            }
        }

        // select the next item outside of boundaries to be highest in box
        foreach (ScanModelItem curOutItem in scanItemList) {
            if (curOutItem.GroupIndex == RESET_VAL) {
                // The recursion depth grows by one for each group, so a page with many rows or
                // columns makes a deep call chain.
                FindWithinThreshold(scanItemList, curOutItem, group + 1, byCol);
                break;
            }
        }
    }

    /// <summary>
    /// This returns RESET_VAL (-1) for a missing model or an out-of-range group. Callers that loop
    /// while i &lt; count simply do nothing in that case.
    /// </summary>
    private static int GetNumGroupItems(IScreenModelItem[,] scanModel, int groupIndex) {
        if (scanModel == null) {
            return RESET_VAL;
        }

        if (groupIndex < 0 || groupIndex > scanModel.GetUpperBound(0)) {
            return RESET_VAL;
        }

        int result = 0;

        for (; result <= scanModel.GetUpperBound(1); result++) {
            if (scanModel[groupIndex, result] == null) {
                break;
            }
        }

        return result;
    }

    private List<IScreenModelItem> GetGroupItems(int groupIndex) {
        IScreenModelItem[,] scanModelLocal = _scanModel;
        var items = new List<IScreenModelItem>();
        int numItems = GetNumGroupItems(scanModelLocal, groupIndex);

        for (int i = 0; i < numItems; i++) {
            IScreenModelItem item = scanModelLocal[groupIndex, i];

            if (item != null) {
                items.Add(item);
            }
        }

        return items;
    }

    private int GetMaxGroups(List<ScanModelItem> scanItemList) {
        int result = RESET_VAL;

        foreach (ScanModelItem item in scanItemList) {
            if (item.GroupIndex > result) {
                result = item.GroupIndex;
            }
        }

        // The highest index plus one gives a count. An empty list gives 0, because the result
        // starts from RESET_VAL (-1).
        return result + 1;
    }

    private int GetMaxGroupItems(List<ScanModelItem> scanItemList) {
        int result = RESET_VAL;

        foreach (ScanModelItem item in scanItemList) {
            if (item.ItemIndex > result) {
                result = item.ItemIndex;
            }
        }

        return result + 1;
    }

    private int SortLinear(ScanModelItem item1, ScanModelItem item2) {
        IScreenModelItem mi1 = item1.ScreenItem;
        IScreenModelItem mi2 = item2.ScreenItem;

        // Items with a set ScanOrder come first, in ascending order. Items where it equals
        // RESET_VAL go after them and are sorted by position: top edge first, then left edge.
        if (mi1.TargetAtom.ScanOrder != RESET_VAL && mi2.TargetAtom.ScanOrder != RESET_VAL) {
            if (mi1.TargetAtom.ScanOrder > mi2.TargetAtom.ScanOrder) {
                return 1;
            }

            if (mi1.TargetAtom.ScanOrder < mi2.TargetAtom.ScanOrder) {
                return -1;
            }

            return 0;
        }

        if (mi1.TargetAtom.ScanOrder == RESET_VAL && mi2.TargetAtom.ScanOrder >= 0) {
            return 1;
        }

        if (mi1.TargetAtom.ScanOrder >= 0 && mi2.TargetAtom.ScanOrder == RESET_VAL) {
            return -1;
        }


        Rectangle box1 = mi1.BoundingBox;
        Rectangle box2 = mi2.BoundingBox;
        int leftEdge1 = box1.X, topEdge1 = box1.Y;
        int leftEdge2 = box2.X, topEdge2 = box2.Y;
        int result = topEdge1 - topEdge2;

        if (result != 0) {
            return result;
        }

        result = leftEdge1 - leftEdge2;

        return result;
    }

    /// <summary>
    /// This sorts by row (top, then left), which is used for RowColumn.
    /// </summary>
    private int SortTLBR(ScanModelItem item1, ScanModelItem item2) {
        Rectangle box1 = item1.ScreenItem.BoundingBox;
        Rectangle box2 = item2.ScreenItem.BoundingBox;
        int leftEdge1 = box1.X, topEdge1 = box1.Y;
        int leftEdge2 = box2.X, topEdge2 = box2.Y;
        int result = topEdge1 - topEdge2;

        if (result != 0) {
            return result;
        }

        result = leftEdge1 - leftEdge2;

        return result;
    }

    /// <summary>
    /// This sorts by column (left, then top), which is used for ColumnRow.
    /// </summary>
    private int SortTLTR(ScanModelItem item1, ScanModelItem item2) {
        Rectangle box1 = item1.ScreenItem.BoundingBox;
        Rectangle box2 = item2.ScreenItem.BoundingBox;
        int leftEdge1 = box1.X, topEdge1 = box1.Y;
        int leftEdge2 = box2.X, topEdge2 = box2.Y;
        int result = leftEdge1 - leftEdge2;

        if (result != 0) {
            return result;
        }

        result = topEdge1 - topEdge2;

        return result;
    }
}
