/*
 * Connects the app's input manager to a region-interaction engine that turns gaze on screen
 * rectangles into selections. Initialize builds the engine from a logger adapter, a settings
 * provider, a screen provider, a switch router and a secure-desktop watcher, and subscribes to
 * window move and resize events. Each screen item gets a region in screen coordinates and a
 * feedback object, both kept in two dictionaries under one lock. An activation callback turns a
 * region activation into a left-click selection at the item's centre. Reset clears the regions
 * and, if the screen has changed, flags a rebuild that the next Update performs; otherwise Update
 * refreshes pending-selection feedback.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Briteza.EyeTracking.RegionInteraction.Standard;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions;
using Region = Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions.Region;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;
using ScreenDeviceProvider = Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen.IScreenProvider;
using Boardmaker.AppHostServices.Platforms.Windows.EyeTracking.SecureDesktop;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Boardmaker.AppHostServices.Platforms.Windows.EyeTracking
{
    /// <summary>
    /// Responsible for interaction between the Rubicon <see cref="InputManager" />
    /// and the <see cref="RegionInteraction" /> class.
    /// </summary>
    internal class GazeInteractionHelper : IGazeInteractionHelper
    {
        /// <summary>
        /// Set in Initialize; its Bounds, ClientOffset and AtomScaleFactor drive MapItemToScreen,
        /// and its move and resize events lead to RecalcRegions.
        /// </summary>
        private InputManager _manager;

        private InputMethodGazeInteraction _inputMethod;

        #region Private
        private Briteza.EyeTracking.RegionInteraction.Standard.IRegionInteraction _regionInteractionManager;
        private ILog _log;
        private GazeSettingsProvider _settingsProvider;
        private ScreenDeviceProvider _screenProvider;
        private SwitchInputRouter _switchInput;
        private Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop.ISecureDesktopWatcher _secureDesktopWatcher;
        /// <summary>
        /// An int is used because Interlocked works on it: Reset stores 1, and Update swaps in 0,
        /// so several Reset calls before one Update still cause a single rebuild.
        /// </summary>
        private int _screenChangePending; // 0=false, 1 = true (Interlocked)

        /// <summary>
        /// The logger is resolved again on each access from the current app's services; it is null
        /// when there is no app or no logger factory, and every use is null-conditional.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger Logger
        {
            get
            {
                var platformApp = IPlatformApplication.Current;
                if (platformApp == null)
                {
                    return null;
                }

                var loggerFactory = platformApp.Services.GetService<ILoggerFactory>();
                return loggerFactory?.CreateLogger<GazeInteractionHelper>();
            }
        }
        #endregion

        #region ---------- Life Cycle ----------

        internal GazeInteractionHelper()
        {
        }

        /// <summary>
        /// The finalizer detaches the window handlers and calls EyeTrackingUtil.Cleanup, which
        /// destroys the static native context shared by all callers of that class.
        /// </summary>
        ~GazeInteractionHelper()
        {
            ClearAll();
            if (_manager != null)
            {
                _manager.OnPositionChanged -= RecalcRegions;
                _manager.OnSizeChanged -= RecalcRegions;
            }

            EyeTrackingUtil.Cleanup();
        }

        #endregion

        #region ----- Initialize -----
        /// <summary>
        /// Initialize with the <see cref="InputMethodGazeInteraction" />.
        /// </summary>
        /// <param name="inputMethod">The <see cref="InputMethodGazeInteraction" />.</param>
        /// <param name="settings">The <see cref="UserSettings" />.</param>
        public void Initialize(InputMethodGazeInteraction inputMethod, UserSettings settings)
        {
            // Initialize must run before the other members, because switch calls, activation and
            // mapping use the fields it sets.
            _inputMethod = inputMethod ?? throw new ArgumentNullException(nameof(inputMethod));

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _manager = InputManagerFactory.Instance();
            _log = new GazeLoggerAdapter(Logger);

            _settingsProvider = new GazeSettingsProvider(EyeTrackingSettings.Factory(settings));
            // A settings change reloads the input method's settings and re-raises the provider's
            // change events, so the engine sees the new values.
            EyeTrackingSettings.Factory(settings).SettingsChanged += GazeInteractionHelper_SettingsChanged;
            _screenProvider = new ScreenProvider(_manager);
            _switchInput = new SwitchInputRouter();
            _secureDesktopWatcher = new Boardmaker.AppHostServices.Platforms.Windows.EyeTracking.SecureDesktop.SecureDesktopWatcher();

            // When the engine is rebuilt, the same settings provider and switch router are reused,
            // and the screen provider and watcher are replaced.
            _regionInteractionManager = new RegionInteraction(_log, _screenProvider, _settingsProvider, _switchInput, null, _secureDesktopWatcher);

            // Window moves and resizes both go through RecalcRegions, which resets the input
            // method.
            _manager.OnPositionChanged += RecalcRegions;
            _manager.OnSizeChanged += RecalcRegions;

            _log?.Debug($"GazeInteractionHelper::Initialize(): app window bounds are {_manager.Bounds}'");
        }

        private void GazeInteractionHelper_SettingsChanged(EyeTrackingSettings settings)
        {
            _inputMethod?.ReloadSettings();
            _settingsProvider.DoSettingsChanged();
        }
        #endregion

        #region ---------- IGazeInteractionHelper interface ----------
        /// <summary>
        /// Determines if an eye tracker is present on the system.
        /// </summary>
        public bool EyeTrackingAvailable => EyeTrackingUtil.IsEyeTrackerAvailable(Logger);

        /// <summary>
        /// Clears all regions. If the screen has changed, the RegionInteraction
        /// object is rebuilt on the next <see cref="Update"/> so its layout
        /// matches the new screen geometry.
        /// </summary>
        public void Reset()
        {
            // Regions are cleared whether or not a rebuild follows, so no region from the old
            // layout stays active.
            ClearAll();

            // Check whether the user moved the app to a new display.
            // If so, RegionInteraction has to be recreated entirely;
            // this is deferred until the next Update().
            if (HasScreenChanged())
            {
                Interlocked.Exchange(ref _screenChangePending, 1);
            }
        }

        /// <summary>
        /// A null engine counts as a change, so a failed rebuild is tried again on the next Reset.
        /// Otherwise a difference in either screen bounds or device name, compared ordinally,
        /// counts as a change.
        /// </summary>
        private bool HasScreenChanged()
        {
            if (_manager == null)
            {
                return false;
            }

            if (_regionInteractionManager == null)
            {
                // Recreation previously failed; retry.
                return true;
            }

            var currentScreen = _screenProvider?.Screen;
            if (currentScreen == null)
            {
                return false;
            }

            var appScreen = RubiconScreen.Factory(_manager.Bounds);
            return appScreen.Bounds != currentScreen.Bounds ||
                   !string.Equals(appScreen.DeviceName, currentScreen.DeviceName, StringComparison.Ordinal);
        }

        private void RecreateRegionInteraction()
        {
            // The teardown and the rebuild run under the map lock, so registration, removal and
            // Update never see a half-replaced engine.
            lock (_mapLock)
            {
                foreach (var feedback in _itemFeedbackMap.Values)
                {
                    feedback.Dispose();
                }

                _itemRegionMap.Clear();
                _itemFeedbackMap.Clear();

                // Dispose the old RegionInteraction, secure desktop watcher and ScreenProvider.
                _regionInteractionManager?.Dispose();
                // The fields are cleared before the replacements are built. If construction
                // throws, the engine stays null, AddRegionForItem skips items, and
                // HasScreenChanged reports a change so a later Reset retries.
                _regionInteractionManager = null;

                _secureDesktopWatcher?.Dispose();
                _secureDesktopWatcher = null;

                _screenProvider?.Dispose();
                _screenProvider = null;

                // Create a fresh ScreenProvider for the current screen.
                var newScreenProvider = new ScreenProvider(_manager);
                var newSecureDesktopWatcher = new Boardmaker.AppHostServices.Platforms.Windows.EyeTracking.SecureDesktop.SecureDesktopWatcher();

                // The new provider and watcher are stored only after the engine is built. On
                // failure they are disposed and the exception goes back to Update.
                try
                {
                    _regionInteractionManager = new RegionInteraction(_log, newScreenProvider, _settingsProvider,
                        _switchInput, null, newSecureDesktopWatcher);
                    _screenProvider = newScreenProvider;
                    _secureDesktopWatcher = newSecureDesktopWatcher;
                }
                catch
                {
                    newSecureDesktopWatcher.Dispose();
                    newScreenProvider.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears all regions from RegionInteraction.
        /// </summary>
        public void ClearAll()
        {
            // A null engine is tolerated here; the feedback objects are disposed and both maps are
            // emptied anyway.
            lock (_mapLock)
            {
                foreach (var feedback in _itemFeedbackMap.Values)
                {
                    feedback.Dispose();
                }

                _regionInteractionManager?.Clear();
                _itemRegionMap.Clear();
                _itemFeedbackMap.Clear();
            }
        }

        /// <summary>
        /// Adds a region for the item.
        /// </summary>
        /// <param name="item">The object to add.</param>
        public void AddRegionForItem(IScreenModelItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The mapping and the feedback creation run before the lock is taken.
            var screenRect = MapItemToScreen(item); // convert to screen coordinates
            _log?.Debug($"GazeInteractionHelper::AddRegionForItem(): adding region {screenRect} for item '{item.AudioCue}'");

            var feedback = new ScreenItemGazeFeedback(_inputMethod, item, _log);
            lock (_mapLock)
            {
                // A null engine means the last rebuild failed, so the item is skipped and not
                // registered.
                if (_regionInteractionManager == null)
                {
                    return;
                }

                // Re-adding an item first removes its old callback, region and feedback, so each
                // item has one region and one feedback object.
                if (_itemRegionMap.ContainsKey(item)) // remove and re-add
                {
                    _regionInteractionManager.RemoveActivationCallback(item);
                    _regionInteractionManager.Remove(item);

                    _itemFeedbackMap[item].Dispose();
                }

                var region = _regionInteractionManager.Add(item, screenRect, feedback);
                // The engine's own arguments are dropped, and the captured item becomes the sender
                // for HandleActivation.
                _regionInteractionManager.AddActivationCallback(item, (s, e) => HandleActivation(item, s, EventArgs.Empty));

                _itemRegionMap[item] = region;
                _itemFeedbackMap[item] = feedback;
            }
        }

        /// <summary>
        /// Removes the region associated with the <see cref="IScreenModelItem" />.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public void RemoveRegionForItem(IScreenModelItem item)
        {
            if (item == null)
            {
                return;
            }

            lock (_mapLock)
            {
                // Membership in the region map decides whether an item is known; unknown items
                // return without touching the engine.
                if (!_itemRegionMap.ContainsKey(item))
                {
                    return;
                }

                if (_itemFeedbackMap.TryGetValue(item, out var feedback))
                {
                    feedback.Dispose();
                }

                _itemRegionMap.Remove(item);
                _itemFeedbackMap.Remove(item);

                _regionInteractionManager?.RemoveActivationCallback(item);
                _regionInteractionManager?.Remove(item);
            }
        }

        /// <summary>
        /// Fires the Pressed event of the gaze switch.
        /// This method is normally used with method external switch.
        /// </summary>
        public void SwitchPressed()
        {
            _switchInput.FirePressed();
        }

        /// <summary>
        /// Fires the Released and then Activated events of the gaze switch.
        /// This method is normally used with method external switch.
        /// </summary>
        public void SwitchReleased()
        {
            // Released is raised before Activated, in that order.
            _switchInput.FireReleased();
            _switchInput.FireActivated();
        }

        /// <summary>
        /// Update the feedback for pending selection of items.
        /// </summary>
        public void Update()
        {
            // A pending screen change requested by Reset() is handled here.
            if (Interlocked.Exchange(ref _screenChangePending, 0) == 1)
            {
                // The rebuild path returns without updating feedback. On failure the engine stays
                // null and the error is logged; the next Reset then detects the change again and
                // requests another rebuild.
                try
                {
                    RecreateRegionInteraction();
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "Failed to recreate gaze region interaction; eye gaze is inactive until the next reset.");
                    return;
                }

                // After a successful rebuild the maps are empty, and the input method is reset
                // before any later Update refreshes feedback.
                _inputMethod.Reset();
                return;
            }

            lock (_mapLock)
            {
                // Each registered feedback object refreshes its pending-selection state while the
                // lock is held.
                foreach (var feedback in _itemFeedbackMap.Values)
                {
                    feedback.UpdatePendingSelectionState();
                }
            }
        }
        #endregion

        #region ---------- Private methods ----------
        private readonly Dictionary<IScreenModelItem, Region> _itemRegionMap = new Dictionary<IScreenModelItem, Region>();
        private readonly Dictionary<IScreenModelItem, ScreenItemGazeFeedback> _itemFeedbackMap = new Dictionary<IScreenModelItem, ScreenItemGazeFeedback>();
        /// <summary>
        /// Guards both maps and the engine while the engine is replaced.
        /// </summary>
        private object _mapLock = new object();

        /// <summary>
        /// Recalculates regions called when the app gets moved.
        /// </summary>
        private void RecalcRegions(object sender, EventArgs e)
        {
            _inputMethod.Reset(); // forces a screen change that calls gazeInteractionHelper.Reset()
        }
        #region Activation
        private void HandleActivation(object sender, object origsender, EventArgs eventArgs)
        {
            // The sender is the item captured by the activation callback; any other sender is
            // ignored.
            if (!(sender is IScreenModelItem item))
            {
                return;
            }

            // The centre uses the item's own box, not the mapped screen rectangle, with integer
            // division: X=100 and Width=51 give centerX 100+25=125.
            var rc = item.BoundingBox;
            var centerX = rc.X + rc.Width / 2;
            var centerY = rc.Y + rc.Height / 2;
            _inputMethod.DoSelection(item, new MouseEventArgs(MouseButtons.Left, 0, centerX, centerY, 0));
        }
        #endregion Activation

        #region ----- Mapping -----
        /// <summary>
        /// Both return 0 until Initialize has set the manager.
        /// </summary>
        private int MenuBarWidthPx => _manager == null ? 0 : _manager.ClientOffset.X;
        private int TitleBarHeightPx => _manager == null ? 0 : _manager.ClientOffset.Y;

        /// <summary>
        /// Width, height, X and Y are scaled by AtomScaleFactor and truncated. Only ScreenModelItem
        /// adds the scaled client offset, and every item then adds the scaled window origin.
        /// Example: box (10,20,100,50), scale 1.5, offset (0,30), bounds origin (200,100) gives
        /// size 150x75, X=15+0+300=315 and Y=30+45+150=225.
        /// </summary>
        private Rectangle MapItemToScreen(IScreenModelItem item)
        {
            var atomRect = item.BoundingBox;
            var rect = item.BoundingBox; // make a copy

            rect.Width = (int)(rect.Width * _manager.AtomScaleFactor);
            rect.Height = (int)(rect.Height * _manager.AtomScaleFactor);
            rect.X = (int)(rect.X * _manager.AtomScaleFactor);
            rect.Y = (int)(rect.Y * _manager.AtomScaleFactor);
            // Items of other IScreenModelItem types skip the client offset and are placed relative
            // to the window origin only.
            if (item is ScreenModelItem)
            {
                rect.X += (int)(_manager.ClientOffset.X * _manager.AtomScaleFactor);
                rect.Y += (int)(_manager.ClientOffset.Y * _manager.AtomScaleFactor);

                _log?.Debug(
                    $"GazeInteractionHelper::MapItemToScreen(): mapped atom rect {atomRect} to rect {rect}");
            }

            rect.X += (int)(_manager.Bounds.X * _manager.AtomScaleFactor);
            rect.Y += (int)(_manager.Bounds.Y * _manager.AtomScaleFactor);
            return rect;
        }
        #endregion Mapping
        #endregion Private methods
    }
}
