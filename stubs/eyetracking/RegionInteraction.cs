// Stands in for the region-interaction library's RegionInteraction (Briteza.EyeTracking.RegionInteraction,
// not served): its host adds screen regions by key; each gaze point lands on the smallest region under it
// (a button rather than the page it is on), which gets focus feedback; with the dwell method, looking at it
// for the dwell time activates it (one activation a look unless continuous dwell is on), with the switch
// method the switch's Activated does.
// An activation shows its feedback, stops it and raises the key's activation callback. Gaze counts for
// nothing while paused or while the secure desktop has the input.
using System.Drawing;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Gaze;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Switch;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings;

namespace Briteza.EyeTracking.RegionInteraction.Standard
{
    public interface IRegionInteraction : IDisposable
    {
        /// <summary>Adds a region (screen pixels) under the key, in place of any the key had.</summary>
        Region Add(object key, Rectangle bounds, IFeedback feedback);
        void Remove(object key);
        void Clear();
        /// <summary>The callback gets the region as sender when the region is activated.</summary>
        void AddActivationCallback(object key, EventHandler callback);
        void RemoveActivationCallback(object key);
    }

    public class RegionInteraction : IRegionInteraction
    {
        private readonly object _lock = new();
        private readonly List<Region> _regions = [];
        private readonly Dictionary<object, EventHandler> _callbacks = [];
        private readonly ILog _log;
        private readonly IScreenProvider _screen;
        private readonly ISettingsProvider _settings;
        private readonly ISwitchProvider _switch;
        private readonly ISecureDesktopWatcher _secureDesktop;
        private readonly IGazeProvider _gaze;
        private readonly bool _ownsGaze;
        private int _dwellTime;
        private ActivationMethod _method;
        private bool _paused, _continuous;
        private Region _focused;
        private int _focusBegun;
        /// <summary>
        /// The bounds of the region a dwell activated (a region rebuilt for the same item keeps them): that region is
        /// not focused again until the gaze leaves it, while smaller regions inside it still are.
        /// </summary>
        private Rectangle? _spent;

        public RegionInteraction(ILog log, IScreenProvider screenProvider, ISettingsProvider settingsProvider,
            ISwitchProvider switchProvider, IGazeProvider gazeProvider, ISecureDesktopWatcher secureDesktopWatcher)
        {
            _log = log;
            _screen = screenProvider ?? throw new ArgumentNullException(nameof(screenProvider));
            _settings = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            _switch = switchProvider;
            _secureDesktop = secureDesktopWatcher;
            _dwellTime = _settings.GlobalInteractionDwellTime;
            _method = _settings.GlobalActivationMethod;
            _paused = _settings.IsPaused;
            _continuous = _settings.ContinuousDwellActivationEnabled;
            _settings.GlobalInteractionDwellTimeChanged += OnDwellTimeChanged;
            _settings.GlobalActivationMethodChanged += OnActivationMethodChanged;
            _settings.IsPausedChanged += OnPausedChanged;
            _settings.ContinuousDwellActivationEnabledChanged += OnContinuousChanged;
            if (_switch != null)
            {
                _switch.Pressed += OnSwitchPressed;
                _switch.Activated += OnSwitchActivated;
            }
            _ownsGaze = gazeProvider == null;
            _gaze = gazeProvider ?? new StreamEngineGazeProvider(log);
            _gaze.GazePointReceived += OnGazePoint;
        }

        public Region Add(object key, Rectangle bounds, IFeedback feedback)
        {
            var region = new Region(key ?? throw new ArgumentNullException(nameof(key)), bounds, feedback);
            lock (_lock)
            {
                RemoveRegion(key);
                _regions.Add(region);
            }
            _log?.Trace($"RegionInteraction: added region {bounds}");
            return region;
        }

        public void Remove(object key)
        {
            lock (_lock)
                RemoveRegion(key);
        }

        public void Clear()
        {
            lock (_lock)
            {
                _regions.Clear();
                _callbacks.Clear();
                _focused = null;
            }
        }

        public void AddActivationCallback(object key, EventHandler callback)
        {
            lock (_lock)
                _callbacks[key] = callback;
        }

        public void RemoveActivationCallback(object key)
        {
            lock (_lock)
                _callbacks.Remove(key);
        }

        public void Dispose()
        {
            _gaze.GazePointReceived -= OnGazePoint;
            if (_ownsGaze)
                _gaze.Dispose();
            _settings.GlobalInteractionDwellTimeChanged -= OnDwellTimeChanged;
            _settings.GlobalActivationMethodChanged -= OnActivationMethodChanged;
            _settings.IsPausedChanged -= OnPausedChanged;
            _settings.ContinuousDwellActivationEnabledChanged -= OnContinuousChanged;
            if (_switch != null)
            {
                _switch.Pressed -= OnSwitchPressed;
                _switch.Activated -= OnSwitchActivated;
            }
            Clear();
        }

        private void RemoveRegion(object key)
        {
            _regions.RemoveAll(r => Equals(r.Key, key));
            if (_focused != null && Equals(_focused.Key, key))
                _focused = null;
        }

        private void OnGazePoint(object sender, GazePointEventArgs e)
        {
            Point? at = null;
            if (e.IsValid && !_paused && !(_secureDesktop?.IsSecureDesktopActive ?? false))
            {
                Rectangle screen = _screen.Screen?.Bounds ?? Rectangle.Empty;
                Size size = _screen.DisplaySize;
                at = new Point(screen.X + (int)(e.Position.X * size.Width), screen.Y + (int)(e.Position.Y * size.Height));
            }

            Region stopped = null, started = null, activated = null;
            int duration = 0;
            lock (_lock)
            {
                int now = Environment.TickCount;
                if (_spent is { } spent && !(at is { } inSpent && spent.Contains(inSpent)))
                    _spent = null;
                Region under = at is { } p
                    ? _regions.Where(r => r.Bounds.Contains(p)).MinBy(r => (long)r.Bounds.Width * r.Bounds.Height)
                    : null;
                if (under != null && under.Bounds == _spent)
                    under = null;
                if (under != _focused)
                {
                    stopped = _focused;
                    started = _focused = under;
                    _focusBegun = now;
                    duration = _method == ActivationMethod.Dwell ? _dwellTime : 0;
                }
                else if (_focused != null && _method == ActivationMethod.Dwell && now - _focusBegun >= _dwellTime)
                {
                    activated = _focused;
                    if (_continuous)
                        _focusBegun = now;
                    else
                    {
                        _focused = null;
                        _spent = activated.Bounds;
                    }
                }
            }

            stopped?.Feedback?.StopFeedback();
            if (started != null)
            {
                _log?.Debug($"RegionInteraction: focus on region {started.Bounds}");
                started.Feedback?.StartFocusFeedback(duration);
            }
            if (activated != null)
                Activate(activated);
        }

        private void OnSwitchPressed(object sender, EventArgs e)
        {
            Region focused;
            lock (_lock)
                focused = _method == ActivationMethod.Switch ? _focused : null;
            focused?.Feedback?.StartActivationFeedback();
        }

        private void OnSwitchActivated(object sender, EventArgs e)
        {
            Region focused;
            lock (_lock)
            {
                focused = _method == ActivationMethod.Switch ? _focused : null;
                _focused = null;
            }
            if (focused != null)
                Activate(focused);
        }

        /// <summary>
        /// Runs outside the lock: the callback may change the regions.
        /// </summary>
        private void Activate(Region region)
        {
            _log?.Debug($"RegionInteraction: activating region {region.Bounds}");
            region.Feedback?.StartActivationFeedback();
            region.Feedback?.StopFeedback();
            EventHandler callback;
            lock (_lock)
                _callbacks.TryGetValue(region.Key, out callback);
            try
            {
                callback?.Invoke(region, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _log?.Error("RegionInteraction: an activation callback failed", ex);
            }
        }

        private void OnDwellTimeChanged(object sender, SettingsChangedEventArgs<int> e) => _dwellTime = e.Value;
        private void OnActivationMethodChanged(object sender, SettingsChangedEventArgs<ActivationMethod> e) => _method = e.Value;
        private void OnPausedChanged(object sender, SettingsChangedEventArgs<bool> e) => _paused = e.Value;
        private void OnContinuousChanged(object sender, SettingsChangedEventArgs<bool> e) => _continuous = e.Value;
    }
}
