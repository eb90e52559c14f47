/*
 * Mouse-pause selection: hovering over a screen item highlights it. In Pause mode, holding the
 * pointer on the item for the hold time selects it; in ExternalSwitch mode, a switch press selects
 * the hovered item. OnMouseMove tracks the hovered item and starts the timer, and OnUpdate, driven
 * by the base Update, advances the progress percentage and calls DoSelection. _prevSelectedAtom
 * keeps a just-selected atom from starting a new countdown until the pointer moves elsewhere.
 */
using System;
using PelteMex.LWData;
using System.Drawing;

namespace PelteMex.Atom
{
    public class InputMethodMousePause : InputMethod
    {
        public const string SETTING_HOLDTIME = "MousePauseHoldTime";
        public const string SETTING_SELECTTYPE = "MousePauseSelectType";
        private const string SETTING_HIGHLIGHTSTYLE = "MousePauseHighlightStyle";
        private const string SETTING_HIGHLIGHTCOLOR = "MousePauseHighlightColor";

        /// <summary>
        /// Hold time in milliseconds, clamped to 500 through 3500; a stored 5000 becomes 3500.
        /// </summary>
        public const int DEFAULT_HOLDTIME = 1500;
        public const int MINIMUM_HOLDTIME = 500;
        public const int MAXIMUM_HOLDTIME = 3500;
        public const MousePauseSelectType DEFAULT_SELECTTYPE = MousePauseSelectType.Pause;

        /// <summary>
        /// Marks that no countdown is running.
        /// </summary>
        private const int RESET_VAL = -1;

        int _holdTime;
        MousePauseSelectType _selType;

        /// <summary>
        /// Environment.TickCount when the hover began, or RESET_VAL when idle.
        /// </summary>
        int _clickStart;

        IScreenModelItem _curItem = null;
        AtlasCore.Base.Input.MouseEventArgs _mouseArgs = null;

        /// <summary>
        /// Atom that was just selected; resting on it again does not restart the countdown.
        /// </summary>
        Atom _prevSelectedAtom;

        public InputMethodMousePause(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
        {
            _type = InputMethodType.MousePause;

            Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;
            Setting_HighlightStyle = SETTING_HIGHLIGHTSTYLE;

            _clickStart = RESET_VAL;

            // The base constructor's call already ran this override, but with the base highlight
            // keys; this reload uses the mouse-pause keys.
            ReloadSettings();

        }

        public override void Reset(ScreenModelFlags flags)
        {
            base.Reset(flags);
            // Any running countdown is cancelled along with the model.
            _clickStart = RESET_VAL;
        }

        public override void ReloadSettings()
        {
            // A missing value gives 1500, which then passes through the clamp.
            _holdTime = GetSettingInRange(LWDataManager.Settings.GetInteger(SETTING_HOLDTIME, DEFAULT_HOLDTIME), MINIMUM_HOLDTIME, MAXIMUM_HOLDTIME);
            _selType = LWDataManager.Settings.GetEnum<MousePauseSelectType>(SETTING_SELECTTYPE, DEFAULT_SELECTTYPE);

            if (_targetAtom != null)
            {
                if (_selType == MousePauseSelectType.ExternalSwitch)
                {
                    int key1num = LWDataManager.Settings.GetInteger("Switch1Key", (int)AtlasCore.Base.RubiconRefactorInterfaces.Keys.Left);
                }
            }
            // The base part reads the highlight colour and style under the keys set in the
            // constructor.
            base.ReloadSettings();
        }

        public override void OnMouseMove(AtlasCore.Base.Input.MouseEventArgs e)
        {
            // A move to the same position as the last event is ignored, so it does not restart
            // anything.
            if (_mouseArgs != null && _mouseArgs.Location == e.Location)
                return;
            _mouseArgs = e;

            IScreenModelItem curItem = HitTest(e.Location);

            // The same item object means no change. When both are null, _prevSelectedAtom is
            // cleared, so after a move onto empty space the last selected atom can start a
            // countdown again.
            if (curItem == _curItem)
            {
                if (curItem == null || _curItem == null)
                {
                    _prevSelectedAtom = null;
                    return;
                }
                if (curItem.Identifier == _curItem.Identifier)
                {
                    return;
                }
            }
            // Pointer still on the just-selected atom with unchanged bounds: no new countdown.
            if (curItem != null && _prevSelectedAtom != null && curItem.TargetAtom == _prevSelectedAtom && curItem.TargetAtom.BoundingBox == _prevSelectedAtom.BoundingBox)
                return;
            _prevSelectedAtom = null;
            // Moving to a different item restarts the countdown.
            _clickStart = RESET_VAL;

            if (_curItem != null)
            {
                // The previous item loses its highlight and its progress.
                HighlightItem(_curItem, false, true);
                _curItem.PendingSelectionPercentage = 0;
            }

            if (curItem != null)
            {
                curItem.HighlightColor = HighlightInfo.Color;
                HighlightItem(curItem, true, true);
                // Only Pause mode starts timing; ExternalSwitch mode waits for OnSysButtonDown.
                if (_selType == MousePauseSelectType.Pause)
                    _clickStart = Environment.TickCount;
            }

            _curItem = curItem;
        }

        public override void OnMouseUp(AtlasCore.Base.Input.MouseEventArgs e)
        {
            IScreenModelItem curItem = HitTest(e.Location);

            // A click on the hovered item counts as its selection: the atom is remembered, the
            // highlight is removed and the timer is stopped, and then the click continues down the
            // chain.
            if (curItem == _curItem && curItem != null)
            {
                _prevSelectedAtom = curItem.TargetAtom;
                if (_curItem != null)
                    HighlightItem(_curItem, false, true);
                _clickStart = RESET_VAL;
            }

            base.OnMouseUp(e);
        }

        public override void OnSysButtonDown(SysButton eBtn)
        {
            if ((eBtn == SysButton.MousePauseSelect) || (eBtn == SysButton.DeviceSwitch1))
            {
                if (_selType == MousePauseSelectType.ExternalSwitch)
                {
                    // Selects at the last known pointer position; before any mouse move nothing
                    // happens, and DoSelection ignores a null _curItem.
                    if (_mouseArgs != null)
                        DoSelection(_curItem, new AtlasCore.Base.Input.MouseEventArgs(AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 0, _mouseArgs.X, _mouseArgs.Y, 0));
                    // In external-switch mode the press is consumed even when nothing is selected.
                    return;
                }
            }
            base.OnSysButtonDown(eBtn);
        }

        protected override void OnUpdate()
        {
            if (_clickStart == RESET_VAL)
                return;


            // Progress is tracked only in Pause mode.
            if (_selType != MousePauseSelectType.Pause)
                return;

            int now = Environment.TickCount;
            // Elapsed time is the TickCount difference; with a hold of 1500, selection fires once
            // 1500 ms have passed.
            if (now - _clickStart >= _holdTime)
            {
                // The timer stops before the selection, so one pause selects only once.
                _clickStart = RESET_VAL;
                if (_curItem != null)
                {
                    // Remembered so that the pointer resting on it does not start another
                    // countdown.
                    _prevSelectedAtom = _curItem.TargetAtom;
                    DoSelection(_curItem, new AtlasCore.Base.Input.MouseEventArgs(AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 0, _mouseArgs.X, _mouseArgs.Y, 0));
                }
            }
            else
            {
                // Progress percentage: 750 ms into a 1500 ms hold gives 750 / 1500 * 100 = 50.
                int value = (int)(((float)(now - _clickStart) / (float)_holdTime) * 100);
                _curItem.HighlightColor = HighlightInfo.Color;
                _curItem.PendingSelectionPercentage = value;
            }
        }

        protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false)
        {
            if (item == null) return;

            item.Highlighted = highlight;
            item.HighlightStyle = _highlightInfo.Style;
            item.HighlightColor = _highlightInfo.Color;

            // The zoom and audio-cue arguments are not passed on, so the base uses false for both;
            // the base then applies the highlight event and the repaint.
            base.HighlightItem(item, highlight, doHighlightEvent);
        }

    }
}
