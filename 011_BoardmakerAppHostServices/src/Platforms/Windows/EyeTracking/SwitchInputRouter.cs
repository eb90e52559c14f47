using System;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Switch;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// The gaze switch that <see cref="RegionInteraction"/> listens to: the app fires its events when
    /// the user's external switch is pressed and released.
    /// </summary>
    internal class SwitchInputRouter : ISwitchProvider
    {
        public event EventHandler Pressed;
        public event EventHandler Released;
        public event EventHandler Activated;

        public void FirePressed() => Pressed?.Invoke(this, EventArgs.Empty);

        public void FireReleased() => Released?.Invoke(this, EventArgs.Empty);

        public void FireActivated() => Activated?.Invoke(this, EventArgs.Empty);
    }
}
