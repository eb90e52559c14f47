/*
 * A process-wide singleton that owns a fallback InputInterface built on a virtual main window
 * host, and lets another IInputInterface take over input temporarily. The host and fallback
 * interface are created lazily, under double-checked locking, once the static AppMngr has been
 * set. Until then, InputInterface can return null. Injected screen-model items and their modality
 * are kept in the manager and re-injected into the current input method whenever the active
 * interface or its input method changes. The manager also stores window bounds, client offset and
 * scale, raises size and position events, and relays scan-menu requests through events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using PelteMex.LWData;
using Microsoft.Extensions.Logging.Abstractions;

namespace PelteMex.Rubicon.Input;

[RubiconObjectProxyable]
public sealed class InputManager : IInputCommander, IDisposable
{
    /// <summary>
    /// Created during type initialization, before any code can assign AppMngr. The constructor's
    /// initialization attempt therefore returns early, and the host is built on a later call.
    /// </summary>
    private static readonly InputManager instance = new();

    private IInputInterface? _currentInterface;
    /// <summary>
    /// Stays null until TryInitialization succeeds, even though its type is not marked nullable.
    /// </summary>
    private InputInterface _appInterface;
    private readonly object _initializationLock = new();
    private readonly object _inputInterfaceLock = new();

    /// <summary>
    /// Volatile because TryInitialization reads it without the lock on its fast path.
    /// </summary>
    private volatile VirtualMainWindowHost? _virtualMainWindowHost;
    private readonly Func<AppMngr, VirtualMainWindowHost> _virtualMainWindowHostFactory;

    private Rectangle  _bounds = new(0, 0, 0, 0);
    private Size _Screen = new(0, 0);
    /// <summary>
    /// Keyed by external id. This is the copy that ReloadInjectedScreenModelItems re-injects, so
    /// items survive switches of interface or input method.
    /// </summary>
    private readonly Dictionary<string, VirtualScreenModelItem> _virtualScreenItems = new();
    /// <summary>
    /// Kept apart from the injected items and never injected by this class.
    /// </summary>
    private readonly Dictionary<InputMethodScanning.ScanAction, VirtualScreenModelItem> _scanMenuItems = new();
    private double _Scale = 1.0;
    private Point _clientOffset = new(0, 0);
    private bool _isVirtualScreenModelModal = false;

    public InputManager() : this(appManager => new VirtualMainWindowHost(appManager))
    {
    }

    internal InputManager(Func<AppMngr, VirtualMainWindowHost> virtualMainWindowHostFactory)
    {
        _virtualMainWindowHostFactory = virtualMainWindowHostFactory ?? throw new ArgumentNullException(nameof(virtualMainWindowHostFactory));
        TryInitialization();
    }

    private void TryInitialization()
    {
        if (_virtualMainWindowHost != null) return;

        lock(_initializationLock)
        {
            // Checked again under the lock so that only one thread builds the host. The attempt is
            // abandoned without error while AppMngr is null.
            if (_virtualMainWindowHost != null || AppMngr == null)
                return;

            var virtualMainWindow = _virtualMainWindowHostFactory(AppMngr);
            // The fallback interface gets no drag-item handlers, so its drag events never reach
            // the virtual host's handler.
            _appInterface = new InputInterface(virtualMainWindow, new KeyboardStateTracker(), new MouseStateTracker(), [], new NullLogger<InputInterface>());
            _appInterface.InputMethodChanged += HandleInputMethodChanged;
            // Assigned last so that a thread passing the unlocked null check only ever sees a
            // fully wired _appInterface.
            _virtualMainWindowHost = virtualMainWindow;
        }
    }

    public static AppMngr AppMngr { set; get; }

    public IInputInterface GetInputInterface()
    {
        return this.InputInterface!;
    }

    internal IInputInterface? InputInterface
    {
        set
        {
            SetInputInterface(value, null, false);
        }
        get
        {
            // Every read retries initialization and prefers the overriding interface over the
            // fallback.
            TryInitialization(); // Need to make sure the virtual window is created at this point
            return _currentInterface ?? _appInterface;
        }
    }

    private void SetInputInterface(IInputInterface? value, IInputInterface? owner, bool onlyIfOwnerMatches)
    {
        TryInitialization();
        lock (_inputInterfaceLock)
        {
            // Used by ReleaseInputInterface: the change is skipped unless the caller still owns
            // the current override.
            if (onlyIfOwnerMatches && !ReferenceEquals(owner, _currentInterface))
                return;

            // Setting the interface that is already current changes nothing and raises no event.
            if (ReferenceEquals(value, _currentInterface))
                return;

            if(value != null)
                _virtualMainWindowHost?.SetActivityInputActive(true);

            if (_currentInterface != null)
                _currentInterface.InputMethodChanged -= HandleInputMethodChanged;

            _currentInterface = value;

            if (_currentInterface != null)
            {
                _currentInterface.InputMethodChanged += HandleInputMethodChanged;
                // A newly active interface gets the stored injected items and modality right away.
                ReloadInjectedScreenModelItems();
            }
            else
            {
                // Clearing the override deactivates activity input on the virtual host. Setting
                // one activates it.
                _virtualMainWindowHost?.SetActivityInputActive(false);
            }
        }

        // Raised outside the lock, and only when the current interface actually changed.
        InputInterfaceChanged?.Invoke();
    }

    /// <summary>
    /// Releases the override only if the given owner still holds it. If A takes over, then B takes
    /// over, A's later release leaves B in place.
    /// </summary>
    internal void ReleaseInputInterface(IInputInterface? owner)
    {
        if (owner == null)
            return;

        SetInputInterface(null, owner, true);
    }

    public void Dispose()
    {
            // Subscribers are removed first, so the interface reset on the next line notifies no
            // one.
            InputInterfaceChanged = null;
            InputInterface = null;
            _appInterface.InputMethodChanged -= HandleInputMethodChanged;
            _appInterface.Dispose();
        }
    public void SysButtonDown(SysButton e)
    {
        InputInterface?.SysButtonDown(e);
    }

    public void SysButtonUp(SysButton e)
    {
        InputInterface?.SysButtonUp(e);
    }

    public string? GetDeviceSwitch1Key()
    {
        return PelteMex.AtlasCore.NetStandard.Platform.BRITEZAPlatformIntegration.Service.Switch1Hotkey.ToString();
    }
    public string? GetDeviceSwitch2Key()
    {
        return PelteMex.AtlasCore.NetStandard.Platform.BRITEZAPlatformIntegration.Service.Switch2Hotkey.ToString();
    }

    public void ReloadInjectedScreenModelItems()
    {
        // Each access to InputInterface re-runs the initialization check and re-reads the current
        // interface.
        if (InputInterface != null && InputInterface.CurrentInputMethod != null)
        {
            // The input method's injected model is cleared and rebuilt from the dictionary, so it
            // ends up holding exactly the stored items.
            InputInterface?.CurrentInputMethod.ClearInjectedScreenModel();
            InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = _isVirtualScreenModelModal;
            foreach (var item in _virtualScreenItems.Values)
            {
                InputInterface.CurrentInputMethod.InjectScreenModelItem(item);
            }
        }
    }

    public void ClearInjectedScreenModel()
    {
        InputInterface?.CurrentInputMethod?.ClearInjectedScreenModel();
        // Clearing the dictionary as well keeps the removed items from returning on the next
        // reload.
        _virtualScreenItems.Clear();
    }

    public VirtualScreenModelItem AddInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
    {
        var newRect = new Rectangle(x, y, width, height);
        // A known id updates the existing object's bounds and audio cue in place and returns that
        // same object without injecting it again. A new id is stored and injected into the current
        // input method.
        if(_virtualScreenItems.ContainsKey(externalId))
        {
            var itemToModify = _virtualScreenItems[externalId];
            itemToModify.BoundingBox = newRect;
            itemToModify.AudioCue = audioCue;
            return itemToModify;
        }
        else
        {
            var newItem = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
            _virtualScreenItems.Add(externalId, newItem);
            InputInterface?.CurrentInputMethod?.InjectScreenModelItem(newItem);
            return newItem;
        }
    }

    private VirtualScreenModelItem CreateInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
    {
        return new VirtualScreenModelItem(new Rectangle(x, y, width, height), Environment.TickCount, externalId, audioCue, ScreenModelItemFlags.IsSelectable);
    }

    public void RemoveInjectedScreenModelItem(string externalId)
    {
        if (_virtualScreenItems.TryGetValue(externalId, out var item))
        {
            // The item is removed from both the fallback and the overriding input methods, since
            // it may have been injected into either. An unknown id does nothing.
            _appInterface?.CurrentInputMethod?.RemoveInjectedScreenModelItem(item);
            _currentInterface?.CurrentInputMethod?.RemoveInjectedScreenModelItem(item);
            _virtualScreenItems.Remove(item.ExternalId);
        }
    }

    public void SetVirtualScreenModelModality(bool isModal)
    {
        // Stored so that later reloads reapply the modality to whichever input method becomes
        // current.
        _isVirtualScreenModelModal = isModal;
        if (InputInterface != null && InputInterface.CurrentInputMethod != null)
        {
            InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = isModal;
        }
    }

    private void HandleInputMethodChanged(InputMethod method)
    {
        // A null method is ignored. A non-null one receives the stored items again.
        if(method != null)
        {
            ReloadInjectedScreenModelItems();
        }
    }

    public event ShowScanMenuHandler? ShowScanMenu;

    public event InputInterfaceChangedHandler? InputInterfaceChanged;

    public event Action<InputMethodScanning.ScanAction>? OnScanMenuAction;

    public VirtualScreenModelItem RegisterScanMenuItem(InputMethodScanning.ScanAction action, int x, int y,int width, int height, string externalId, string audioCue)
    {
        var newItem = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
        // Unlike AddInjectedScreenModelItem, a repeated action replaces the stored item with a
        // newly created object.
        if (_scanMenuItems.ContainsKey(action))
        {
            _scanMenuItems[action] = newItem;
        }
        else
        {
            _scanMenuItems.Add(action, newItem);
        }
        return newItem;
    }

    public VirtualScreenModelItem? GetScanMenuItem(InputMethodScanning.ScanAction scanAction)
    {
        // Returns null for an action that has not been registered.
        if(_scanMenuItems.ContainsKey(scanAction))
        {
            return _scanMenuItems[scanAction];
        }
        return null;
    }

    public void ToggleScanMenu(bool showBack, bool showReset, bool showCancel, int xPos, int yPos)
    {
        ShowScanMenu?.Invoke(showBack, showReset, showCancel, xPos, yPos);
    }

    public void DoScanMenuBack()
    {
        // The Back button maps to the Up scan action.
        OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Up);
    }

    public void DoScanMenuReset()
    {
        OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Reset);
    }

    public void DoScanMenuCancel()
    {
        OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Cancel);
    }

    public void SetWindowLayout(int width, int height, int xPos, int yPos)
    {
        var lastBounds = this._bounds;
        _bounds = new Rectangle(xPos, yPos, width, height);

        // Location and size are compared separately. Moving from (0,0,800,600) to (10,0,800,600)
        // raises only OnPositionChanged. Both events fire before the virtual host is resized.
        if (!lastBounds.Location.Equals(this._bounds.Location))
        {
            OnPositionChanged?.Invoke(this, EventArgs.Empty);
        }

        if (!lastBounds.Size.Equals(this._bounds.Size))
        {
            OnSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        if (_virtualMainWindowHost != null)
        {
            // The virtual host is resized with drawing suspended, and only once it exists.
            using (_virtualMainWindowHost.MainWindow.DoSuspendDrawing(true))
            {
                _virtualMainWindowHost.OnSizeChange(new Size(width, height));
            }
        }
    }

    public void SetClientOffset(int menubarWidth, int titlebarHeight)
    {
        // Stored only; no event is raised and the virtual host is not told.
        _clientOffset.X = menubarWidth;
        _clientOffset.Y = titlebarHeight;
    }

    public double AtomScaleFactor { get { return _Scale; } }

    public void SetAtomScaleFactor(double scale) {  _Scale = scale; }

    public Point ClientOffset { get { return _clientOffset; } }

    public Rectangle Bounds { get { return _bounds; } }

    public Size ScreenSize { get { return _Screen; } }

    public event EventHandler? OnSizeChanged;

    public event EventHandler? OnPositionChanged;

    public bool HasEyeTracker()
    {
        // True only when the factory returns an object whose EyeTrackingAvailable is true. A null
        // result gives false.
        return GazeInteractionHelperFactory.Create() is { EyeTrackingAvailable: true };
    }

    public PelteMex.Rubicon.Input.EyeTrackingSettings EyeTrackingSettings()
    {
        // Each call builds new settings from the current LWDataManager.Settings.
        return PelteMex.Rubicon.Input.EyeTrackingSettings.Factory(LWDataManager.Settings);
    }

    public void ReloadSettings()
    {
        // Both the fallback and the overriding interface are reloaded, since either may hold an
        // input method.
        _appInterface?.CurrentInputMethod?.ReloadSettings();
        _currentInterface?.CurrentInputMethod?.ReloadSettings();
    }

    public void SetVirtualWindowInputMethod(InputMethodType inputType)
    {
        // Calls made before the virtual host exists are ignored without error.
        if (_virtualMainWindowHost == null) return; // Should never be null, but just in case

        _virtualMainWindowHost.InputType = inputType;
    }

    public static InputManager Instance => instance;
}
