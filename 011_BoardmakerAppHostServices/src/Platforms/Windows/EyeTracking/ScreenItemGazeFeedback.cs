using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    internal class ScreenItemGazeFeedback : IFeedback, IDisposable
    {
        private const int INVALID_STARTTIME = -1;

        private IScreenModelItem _parentItem;

        private readonly ILog _log;

        private int _focusBegunTick = INVALID_STARTTIME;

        private int _focusDuration;

        private int _lastPendingSelectionPercentage;

        private bool _keepsHighlight;

        private Action<bool> _highlight;

        private Func<int> _getTickCount = () => Environment.TickCount;

        private Func<System.Drawing.Color> _getFeedbackColor;

        private Func<GazeFeedbackMode?> _getFeedbackMode = GetConfiguredFeedbackMode;

        internal ScreenItemGazeFeedback(InputMethodGazeInteraction inputMethod, IScreenModelItem parentItem, ILog logger)
        {
            if (inputMethod is null)
            {
                throw new ArgumentNullException(nameof(inputMethod));
            }
            if (parentItem is null)
            {
                throw new ArgumentNullException(nameof(parentItem));
            }

            _parentItem = parentItem;
            _log = logger;
            _highlight = (bool highlighted) => inputMethod.DoHighlight(parentItem, highlighted);
            _getFeedbackColor = () => inputMethod.HighlightInfo.Color;
        }

        /// <summary>
        /// Lets the clock, highlight action, colour and mode source be supplied directly instead of
        /// from the input method and stored settings.
        /// </summary>
        internal ScreenItemGazeFeedback(IScreenModelItem parentItem, Func<int> getTickCount, Action<bool> highlight, Func<System.Drawing.Color> getFeedbackColor, Func<GazeFeedbackMode?> getFeedbackMode)
        {
            _parentItem = parentItem ?? throw new ArgumentNullException(nameof(parentItem));
            _getTickCount = getTickCount ?? throw new ArgumentNullException(nameof(getTickCount));
            _highlight = highlight ?? throw new ArgumentNullException(nameof(highlight));
            _getFeedbackColor = getFeedbackColor ?? throw new ArgumentNullException(nameof(getFeedbackColor));
            _getFeedbackMode = getFeedbackMode ?? throw new ArgumentNullException(nameof(getFeedbackMode));
        }

        private static GazeFeedbackMode? GetConfiguredFeedbackMode()
        {
            // Returns null when no settings are available; callers then treat the mode as unknown
            // and highlight at focus start.
            var settings = EyeTrackingSettings.Factory((UserSettings)null!);
            if (settings is not null)
            {
                EyeTrackingActivationMethod activationMethod = settings.GetActivationMethod();
                return new GazeFeedbackMode
                (
                    activationMethod,
                    settings.GetFeedbackStyle(),
                    settings.GetSwitchWaitTime()
                );
            }
            return default;
        }

        public void StartActivationFeedback()
        {
        }

        public void StartFocusFeedback(int duration = 0, int seekTime = 0)
        {
            var mode = _getFeedbackMode();
            
            // feedback duration must be >0 to be used within visible intervals <1-100>%; 0 means immediate (visible)
            if (duration <= 0)
            {
                if (mode?.Method == EyeTrackingActivationMethod.SwitchDwell)
                {
                    duration = Math.Max(mode.Value.SwitchWaitTimeMs, 0);
                }
            }

            // Clamps the seek offset into the dwell window so progress never starts negative or
            // past completion; with duration 0 the seek is always 0.
            int seek = Math.Clamp(seekTime, min: 0, max: Math.Max(duration, 0));

            // first, mark the start of focus, determining dwell time (and initial feedback state if any)
            _focusBegunTick = _getTickCount() - seek;
            _focusDuration = duration;
            
            if (_parentItem is not null)
            {
                // Every method except gaze dwell keeps the highlight, and gaze dwell keeps it only
                // with the Highlighted style; a null mode also keeps it.
                _keepsHighlight = 
                    mode?.Method != EyeTrackingActivationMethod.GazeDwell ||
                    mode?.Style == PendingSelectionStyle.Highlighted;

                _parentItem.HighlightColor = _getFeedbackColor();

                // Initial percentage reflects time already spent, e.g. seek 300 ms of a 1200 ms
                // dwell gives 25; a zero duration starts at 0 to avoid dividing by zero.
                int initialPercentage = duration > 0 ? seek * 100 / duration : 0;
                _parentItem.PendingSelectionPercentage = initialPercentage;
                _lastPendingSelectionPercentage = initialPercentage;

                // secondly, visualize the feedback start based on the gaze activation feedback style chosen
                switch (mode?.Method)
                {
                    case EyeTrackingActivationMethod.GazeDwell:
                        switch (mode?.Style)
                        {
                            case PendingSelectionStyle.Highlighted:

                                _highlight(true);
                                break;
                        }
                        break;

                    case EyeTrackingActivationMethod.SwitchDwell:
                        _highlight(true);
                        break;

                    // With no configured mode the item is highlighted as the default feedback.
                    case null:
                        _highlight(true);
                        break;
                }
            }
        }

        public void StopFeedback()
        {
            // Marks the item as outside a focus cycle so UpdatePendingSelectionState stops drawing
            // progress.
            _focusBegunTick = INVALID_STARTTIME;

            // stop the gaze activation feedback and turn off any pending selection feedback
            if (_parentItem is not null)
            {
                // turn off pending selection feedback
                _parentItem.PendingSelectionPercentage = 0;
                // Resetting the cached value lets the next focus cycle redraw from the first delta
                // above 5.
                _lastPendingSelectionPercentage = 0;

                // turn off the highlighting
                _highlight(false);
            }
        }

        #region IDisposable 

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // the parent item is only referenced here and is not owned by this class
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Custom logic for our animation handling

        /// <summary>
        /// Call repeatedly while focused; does nothing before StartFocusFeedback or after
        /// StopFeedback.
        /// </summary>
        internal void UpdatePendingSelectionState()
        {
            if (_parentItem is null)
            {
                return;
            }
            else if (_focusBegunTick == INVALID_STARTTIME)
            {
                // not in a focus cycle
                return;
            }

            int pendingSelectionPercentage = 0;
            // Elapsed milliseconds since focus began, as float so the division below keeps its
            // fraction; TickCount wraps, so subtracting ints keeps the difference right across the
            // wrap.
            float elapsed = _getTickCount() - _focusBegunTick;
            if (elapsed <= 0)
            {
                pendingSelectionPercentage = 0;
            }
            else if (elapsed <= _focusDuration)
            {
                // Example: 450 ms elapsed of a 1500 ms dwell gives 30. When duration is 0, elapsed is
                // positive and exceeds it, so this branch is skipped and the result is 100.
                pendingSelectionPercentage = (int)((elapsed / _focusDuration) * 100);
            }
            else // elapsed > _focusDuration
            {
                pendingSelectionPercentage = 100;
            }

            // NOTE: All visual updates to the screen item itself MUST be performed on the GUI thread (main thread) by the caller of this method!

            // try to produce a somewhat smooth animation - skip updates for too small deltas
            if (Math.Abs(_lastPendingSelectionPercentage - pendingSelectionPercentage) > 5)
            {
                // re-apply the feedback color, in case it was changed after StartFocusFeedback() was called
                _parentItem.HighlightColor = _getFeedbackColor();

                // draw
                _parentItem.PendingSelectionPercentage = pendingSelectionPercentage;
                _lastPendingSelectionPercentage = pendingSelectionPercentage;
            }

            // while the dwell is in progress, the item is not shown highlighted unless the feedback mode keeps the highlight
            if (!_keepsHighlight && 0 < pendingSelectionPercentage && pendingSelectionPercentage < 100 && _parentItem.Highlighted)
            {
                _parentItem.Highlighted = false;
            }
        }
        #endregion
    }

    internal class ScreenProvider : IScreenProvider, IDisposable
    {
        private InputManager _inputManager;

        private RubiconScreen _screen;

        private ScreenProvider() { }

        internal ScreenProvider(InputManager manager)
        {
            if (manager is null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            _inputManager = manager;
            // Picks the monitor under the centre of the input manager's bounds, or the primary
            // monitor when those bounds are empty.
            _screen = RubiconScreen.Factory(_inputManager.Bounds);
        }

        #region IDisposable 

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }


        ~ScreenProvider()
        {
        }

        #endregion

        public IScreen Screen => _screen;

        /// <summary>
        /// Reports an empty size rather than throwing when no screen was created.
        /// </summary>
        public System.Drawing.Size DisplaySize => _screen is null ? new(0, 0) : _screen.Bounds.Size;

        public event EventHandler? DisplaySettingsChanging;
        public event EventHandler<Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen.ScreenChangedEventArgs>? DisplaySettingsChanged;
        public event EventHandler<Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen.DisplaySizeChangedEventArgs>? DisplaySizeChanged;
    }
}
