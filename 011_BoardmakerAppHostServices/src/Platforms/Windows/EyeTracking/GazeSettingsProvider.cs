using PelteMex.Rubicon.Input;
using System;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// Provides the settings for <see cref="RegionInteraction"/>.
    /// </summary>
    internal class GazeSettingsProvider : ISettingsProvider
    {
        private EyeTrackingSettings _rubiconSettings;
        private bool _isPaused;

        private GazeSettingsProvider() { }

        internal GazeSettingsProvider(EyeTrackingSettings settings)
        {
            _rubiconSettings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        private void LogSettings()
        {
            LogSetting(
                nameof(IsPaused), IsPaused);
            LogSetting(
                nameof(GlobalInteractionDwellTime), GlobalInteractionDwellTime);
            LogSetting(
                nameof(ContinuousDwellActivationEnabled), ContinuousDwellActivationEnabled);
            LogSetting(
                nameof(GlobalActivationMethod), GlobalActivationMethod);
            LogSetting(
                nameof(GlobalSwitchClickRepeatDuration), GlobalSwitchClickRepeatDuration);
            LogSetting(
                nameof(GlobalSwitchClickPressDuration), GlobalSwitchClickPressDuration);
            LogSetting(
                nameof(PauseOnRegionUpdate), PauseOnRegionUpdate);
        }

        private void LogSetting(string settingName, object settingValue)
        {
            // This writes to Console, not to the app logger.
            Console.WriteLine($"Gaze Interaction Setting '{settingName}' has value '{settingValue}'");
        }

        #region ISettingsProvider interface
        public event EventHandler<SettingsChangedEventArgs<bool>> IsPausedChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalInteractionDwellTimeChanged;
        public event EventHandler<SettingsChangedEventArgs<ActivationMethod>> GlobalActivationMethodChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickRepeatDurationChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickPressDurationChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> PauseOnRegionUpdateChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> ContinuousDwellActivationEnabledChanged;

        /// <summary>
        /// Gets or sets the value determining if interactions should be paused.
        /// For more info, see <see cref="ISettingsProvider.IsPaused"/>.
        /// </summary>
        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                // The event fires only on a real change, so setting the same value again is
                // silent.
                if (_isPaused != value)
                {
                    _isPaused = value;
                    IsPausedChanged?.Invoke(this, new SettingsChangedEventArgs<bool>(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the dwell time for interactions.
        /// For more info, see <see cref="ISettingsProvider.GlobalInteractionDwellTime"/>.
        /// </summary>
        public int GlobalInteractionDwellTime
        {
            get => _rubiconSettings.GetDwellTime();
            set
            {
                // The comparison reads back through the getter, so the change event fires only
                // when the stored value really differs.
                if (GlobalInteractionDwellTime != value)
                {
                    _rubiconSettings.SetDwellTime(value);
                    GlobalInteractionDwellTimeChanged?.Invoke(this, new SettingsChangedEventArgs<int>(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value determining if continuous activation is enabled.
        /// For more info, see <see cref="ISettingsProvider.ContinuousDwellActivationEnabled"/>.
        /// </summary>
        public bool ContinuousDwellActivationEnabled
        {
            // This is always false, and writes are ignored, so its change event is never raised.
            get => false;
            set { }
        }

        /// <summary>
        /// Gets or sets the value determining the type of activation.
        /// For more info, see <see cref="ISettingsProvider.GlobalActivationMethod"/>.
        /// </summary>
        public ActivationMethod GlobalActivationMethod
        {
            get => ToActivationMethod(_rubiconSettings.GetActivationMethod());
            set
            {
                if (GlobalActivationMethod != value)
                {
                    _rubiconSettings.SetActivationMethod(ToEyeTrackingActivationMethod(value));
                    GlobalActivationMethodChanged?.Invoke(this, new SettingsChangedEventArgs<ActivationMethod>(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value determining the duration of time between triggering a
        /// switch event.
        /// For more info, see <see cref="ISettingsProvider.GlobalSwitchClickRepeatDuration"/>.
        /// </summary>
        public int GlobalSwitchClickRepeatDuration
        {
            get => _rubiconSettings.GetSwitchWaitTime();
            set
            {
                if (GlobalSwitchClickRepeatDuration != value)
                {
                    _rubiconSettings.SetSwitchWaitTime(value);
                    GlobalSwitchClickRepeatDurationChanged?.Invoke(this, new SettingsChangedEventArgs<int>(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value determining the press duration of switches.
        /// For more info, see <see cref="ISettingsProvider.GlobalSwitchClickPressDuration"/>.
        /// </summary>
        public int GlobalSwitchClickPressDuration
        {
            // This is always 0 and writes are ignored. DoSettingsChanged still sends 0 for it.
            get => 0;
            set { }
        }

        /// <summary>
        /// Gets or sets the value determining if regions should be paused when they are updated.
        /// For more info, see <see cref="ISettingsProvider.PauseOnRegionUpdate"/>.
        /// </summary>
        public bool PauseOnRegionUpdate
        {
            // This is always false. The setter has no effect.
            get => false;
            set
            {
            }
        }
        #endregion ISettingsProvider interface

        /// <summary>
        /// The app's activation method as the region interaction names it, and back.
        /// </summary>
        private static ActivationMethod ToActivationMethod(EyeTrackingActivationMethod method) => method switch
        {
            EyeTrackingActivationMethod.GazeDwell => ActivationMethod.Dwell,
            EyeTrackingActivationMethod.SwitchDwell => ActivationMethod.Switch,
            _ => ActivationMethod.None,
        };

        private static EyeTrackingActivationMethod ToEyeTrackingActivationMethod(ActivationMethod method) => method switch
        {
            ActivationMethod.Dwell => EyeTrackingActivationMethod.GazeDwell,
            ActivationMethod.Switch => EyeTrackingActivationMethod.SwitchDwell,
            _ => EyeTrackingActivationMethod.None,
        };

        /// <summary>
        /// Raises every change event with the current values, whether they changed or not, so
        /// RegionInteraction picks up edits made outside this provider. Pause is not included.
        /// </summary>
        public void DoSettingsChanged()
        {
            GlobalInteractionDwellTimeChanged?.Invoke(
                this, new SettingsChangedEventArgs<int>(GlobalInteractionDwellTime));
            GlobalActivationMethodChanged?.Invoke(this,
                new SettingsChangedEventArgs<ActivationMethod>(GlobalActivationMethod));
            GlobalSwitchClickPressDurationChanged?.Invoke(this,
                new SettingsChangedEventArgs<int>(GlobalSwitchClickPressDuration));
            GlobalSwitchClickRepeatDurationChanged?.Invoke(this,
                new SettingsChangedEventArgs<int>(GlobalSwitchClickRepeatDuration));
        }
    }
}
