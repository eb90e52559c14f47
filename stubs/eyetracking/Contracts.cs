// Stands in for the contracts of the gaze region-interaction library (Briteza.EyeTracking.RegionInteraction,
// not served): what its host hands in (log, screen, settings, switch, secure-desktop watcher, gaze source)
// and what it hands back (regions and their feedback). Only the members the host's gaze files use, and
// those RegionInteraction reads.
using System.Drawing;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;

namespace Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging
{
    public interface ILog
    {
        void Debug(string message);
        void Trace(string message);
        void Info(string message);
        void Warn(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
        void Fatal(string message, Exception ex = null);
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation
{
    /// <summary>
    /// Dwell: looking at a region for the dwell time activates it. Switch: a switch activates the region
    /// looked at.
    /// </summary>
    public enum ActivationMethod
    {
        None,
        Dwell,
        Switch
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings
{
    public class SettingsChangedEventArgs<T>(T value) : EventArgs
    {
        public T Value { get; } = value;
    }

    /// <summary>
    /// The interaction settings; RegionInteraction reads them once and follows their change events.
    /// </summary>
    public interface ISettingsProvider
    {
        event EventHandler<SettingsChangedEventArgs<bool>> IsPausedChanged;
        event EventHandler<SettingsChangedEventArgs<int>> GlobalInteractionDwellTimeChanged;
        event EventHandler<SettingsChangedEventArgs<ActivationMethod>> GlobalActivationMethodChanged;
        event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickRepeatDurationChanged;
        event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickPressDurationChanged;
        event EventHandler<SettingsChangedEventArgs<bool>> PauseOnRegionUpdateChanged;
        event EventHandler<SettingsChangedEventArgs<bool>> ContinuousDwellActivationEnabledChanged;

        /// <summary>No region is focused or activated while paused.</summary>
        bool IsPaused { get; set; }

        /// <summary>Milliseconds of looking at a region before dwell activates it.</summary>
        int GlobalInteractionDwellTime { get; set; }

        /// <summary>Dwell activates again, each dwell time, while the gaze stays on the region.</summary>
        bool ContinuousDwellActivationEnabled { get; set; }

        ActivationMethod GlobalActivationMethod { get; set; }

        int GlobalSwitchClickRepeatDuration { get; set; }

        int GlobalSwitchClickPressDuration { get; set; }

        bool PauseOnRegionUpdate { get; set; }
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks
{
    /// <summary>
    /// What a region shows: focus (duration: the milliseconds until activation, 0 when a switch
    /// activates), activation, and neither.
    /// </summary>
    public interface IFeedback
    {
        void StartFocusFeedback(int duration = 0, int seekTime = 0);
        void StartActivationFeedback();
        void StopFeedback();
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions
{
    /// <summary>
    /// An area of the screen (in screen pixels) that gaze can activate, under its host's key.
    /// </summary>
    public class Region(object key, Rectangle bounds, Models.Feedbacks.IFeedback feedback)
    {
        public object Key { get; } = key;
        public Rectangle Bounds { get; } = bounds;
        public Models.Feedbacks.IFeedback Feedback { get; } = feedback;
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen
{
    public interface IScreen
    {
        string DeviceName { get; }
        Rectangle WorkingArea { get; }
        Rectangle Bounds { get; }
    }

    public class ScreenChangedEventArgs : EventArgs;

    public class DisplaySizeChangedEventArgs : EventArgs;

    /// <summary>
    /// The screen the eye tracker is mounted on: gaze, given as fractions of the display, lands on it.
    /// </summary>
    public interface IScreenProvider : IDisposable
    {
        IScreen Screen { get; }
        Size DisplaySize { get; }
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Switch
{
    /// <summary>
    /// A switch the user presses; Activated activates the region looked at when the method is Switch.
    /// </summary>
    public interface ISwitchProvider
    {
        event EventHandler Pressed;
        event EventHandler Released;
        event EventHandler Activated;
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Gaze
{
    /// <summary>
    /// Where the eyes look, as fractions of the display (0..1); not valid while no gaze is seen.
    /// </summary>
    public class GazePointEventArgs(bool isValid, PointF position) : EventArgs
    {
        public bool IsValid { get; } = isValid;
        public PointF Position { get; } = position;
    }

    /// <summary>
    /// A source of gaze points; without one, RegionInteraction reads the local eye tracker.
    /// </summary>
    public interface IGazeProvider : IDisposable
    {
        event EventHandler<GazePointEventArgs> GazePointReceived;
    }
}

namespace Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop
{
    /// <summary>
    /// Whether the system's secure desktop (sign-in, elevation prompts) has the input; gaze does nothing then.
    /// </summary>
    public interface ISecureDesktopWatcher : IDisposable
    {
        bool IsSecureDesktopActive { get; }
    }
}
