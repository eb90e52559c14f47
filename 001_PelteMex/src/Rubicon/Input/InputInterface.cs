/*
 * Forwards keyboard, mouse, system-button and drag events to the main window host's input handler.
 * Key events are converted first. They are dropped while input is suspended or when they match the
 * active scanning switch keys, and only otherwise do they update the keyboard tracker and reach
 * the handler. Drag events are serialized by a one-slot semaphore and run through every drag-item
 * handler, which fill a shared DataObjectHelper. They reach the host only if some handler accepted
 * them, and a Drop arms a flag that swallows the next Leave. The host's input-method changes are
 * relayed to InputMethodChanged until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Input;

[RubiconObjectProxyable]
public sealed class InputInterface : IInputInterface, IDisposable
{
    private readonly MainWindowHostBase? _mainWindowHost;
    private readonly IKeyboardStateTracker _keyboardStateTracker;
    private readonly IMouseStateTracker _mouseStateTracker;
    private readonly IEnumerable<IDragItemHandler> _dragItemHandlers;
    private readonly ILogger _logger;
    /// <summary>
    /// Set by SuspendInput and cleared by ResumeInput. It gates key, mouse and system-button
    /// events, but not drag events or UpdateKeyState.
    /// </summary>
    private bool IsSuspended = false;
   
    public Action<InputMethod>? InputMethodChanged { get; set; }

    // Suppresses the DragLeave that follows a DragDrop.
    private readonly SemaphoreSlim _eventSemaphore = new(1, 1);
    /// <summary>
    /// Read and written only while _eventSemaphore is held, so concurrent drag events cannot race
    /// on it.
    /// </summary>
    private bool _suppressNextLeave;

    public InputInterface(
        MainWindowHostBase mainWindowHost, 
        IKeyboardStateTracker keyboardStateTracker,
        IMouseStateTracker mouseStateTracker,
        IEnumerable<IDragItemHandler> dragItemHandlers,
        ILogger<InputInterface> logger)
    {
        _keyboardStateTracker = keyboardStateTracker;
        _mouseStateTracker = mouseStateTracker;
        _dragItemHandlers = dragItemHandlers;
        _logger = logger;
        _mainWindowHost = mainWindowHost;
        // This subscription is removed in Dispose. It is the path by which input-method changes
        // reach InputMethodChanged.
        _mainWindowHost.InputMethodChanged += HandleInputMethodChanged;
    }

    /// <summary>
    /// Each drag entry point picks the matching host callback, with the host and its InputHandler
    /// assumed non-null. HandleDragEvent decides whether that callback runs.
    /// </summary>
    public async Task DragEnter(MouseEvent e, DragItem dragItem) => await HandleDragEvent(e, dragItem, DragEventType.Enter, _mainWindowHost!.InputHandler!.OnVisualDragEnter);
    public async Task DragOver(MouseEvent e, DragItem dragItem) => await HandleDragEvent(e, dragItem, DragEventType.Over, _mainWindowHost!.InputHandler!.OnVisualDragOver);
    public async Task DragDrop(MouseEvent e, DragItem dragItem) => await HandleDragEvent(e, dragItem, DragEventType.Drop, _mainWindowHost!.InputHandler!.OnVisualDragDrop);
    public async Task DragLeave(MouseEvent e, DragItem dragItem) => await HandleDragEvent(e, dragItem, DragEventType.Leave, _mainWindowHost!.InputHandler!.OnVisualDragLeave);

    public void KeyDown(KeyboardEvent e)
    {
        var keyArgs = KeyboardEventConverter.ToEventArgs(e);
        // The filter check comes before the tracker update, so a dropped switch key never changes
        // the tracked modifier state.
        if (IsSuspended || FilterForInputMethod(keyArgs))
            return;

        _keyboardStateTracker.Update(e);
        _mainWindowHost?.InputHandler?.OnKeyDown(keyArgs);

        var pressArgs = KeyboardEventConverter.ToKeyPressEventArgs(e);
        // The key-press notification follows the key-down, and only when the converter produces
        // press arguments.
        if (pressArgs != null)
            _mainWindowHost?.InputHandler?.OnKeyPress(pressArgs);
    }

    public void KeyUp(KeyboardEvent e)
    {
        var keyArgs = KeyboardEventConverter.ToEventArgs(e);
        if (IsSuspended || FilterForInputMethod(keyArgs))
            return;
        
        _keyboardStateTracker.Update(e);
        _mainWindowHost?.InputHandler?.OnKeyUp(keyArgs);
    }

    public void MouseDown(MouseEvent e)
    {
        if (IsSuspended)
            return;

        // Modifier state is refreshed from the mouse event through the keyboard tracker, not the
        // mouse tracker.
        _keyboardStateTracker.Update(e);
        var eventArgs = MouseEventConverter.ToEventArgs(e);
        _mainWindowHost?.InputHandler?.OnMouseDown(eventArgs);
    }

    public void MouseDoubleClick(MouseEvent e)
    {
        if (IsSuspended)
            return;

        var eventArgs = MouseEventConverter.ToEventArgs(e);
        _mainWindowHost?.InputHandler?.OnMouseDoubleClick(eventArgs);
    }

    public void MouseUp(MouseEvent e)
    {
        if (IsSuspended)
            return;
        
        _mouseStateTracker.Update(e);
        _mainWindowHost?.InputHandler?.OnMouseUp(MouseEventConverter.ToEventArgs(e));
    }

    public void MouseMove(MouseEvent e)
    {
        if (IsSuspended)
            return;
        
        _mouseStateTracker.Update(e);
        _mainWindowHost?.InputHandler?.OnMouseMove(MouseEventConverter.ToEventArgs(e, false));
    }

    public void SysButtonDown(SysButton e)
    {
        if (IsSuspended)
            return;
        
        _mainWindowHost?.InputHandler?.OnSysButtonDown(e);
    }

    public void SysButtonUp(SysButton e)
    {
        if (IsSuspended)
            return;
        
        _mainWindowHost?.InputHandler?.OnSysButtonUp(e);
    }

    /// <summary>
    /// Not gated by suspension, so modifier state stays current while input is suspended.
    /// </summary>
    public void UpdateKeyState(KeyStateEvent e)
    {
        _keyboardStateTracker.Update(e);
    }
    
    public InputMethod? CurrentInputMethod => _mainWindowHost != null ? _mainWindowHost.CurrentInputMethod : null;

    public void SuspendInput()
    {
        IsSuspended = true;
    }

    public void ResumeInput()
    {
        IsSuspended = false;
    }

    private async Task HandleDragEvent(
        MouseEvent e,
        DragItem dragItem,
        DragEventType type,
        Action<PelteMex.AtlasCore.Base.Input.DragEventArgs> inputHandler)
    {
        var doh = new DataObjectHelper();
        var shouldHandle = false;

        // The semaphore is held across the awaited handler calls and the host callback, so a
        // second drag event waits until the first has finished.
        await _eventSemaphore.WaitAsync();
        try
        {
            // A Leave directly after a Drop consumes the flag and returns before any handler runs.
            // The finally block still releases the semaphore. In the sequence Enter, Over, Drop,
            // Leave, the Leave is skipped, and a later Leave is processed normally.
            if (type == DragEventType.Leave && _suppressNextLeave)
            {
                _suppressNextLeave = false;
                _logger.LogDebug("DragLeave suppressed - follows DragDrop, placement not cancelled.");
                return;
            }

            foreach (var handler in _dragItemHandlers)
            {
                // A failing handler must not stop the others, so each is isolated and logged.
                try
                {
                    // Every handler runs even after one has returned true. Any single true makes
                    // the event reach the host.
                    if (await handler.ProcessDragItem(dragItem, type, doh))
                        shouldHandle = true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "HandleDragEvent failed for handler {HandlerName}.", handler.GetType().Name);
                }
            }

            if (shouldHandle)
                inputHandler(DragEventConverter.ToEventArgs(e, doh));

            // Armed after every Drop, whether or not it was forwarded. It stays armed through any
            // later Enter or Over until the next Leave consumes it.
            if (type == DragEventType.Drop)
                _suppressNextLeave = true;
        }
        finally
        {
            _eventSemaphore.Release();
        }
    }

    private void HandleInputMethodChanged(InputMethod method)
    {
        InputMethodChanged?.Invoke(method);
    }
    
    /// <summary>
    /// Reads the settings on every key event and filters only while the current input method is
    /// scanning. With Autoscan, the default, only the Switch1Key is dropped, which defaults to
    /// Left. With TwoSwitch, both Switch1Key and Switch2Key are dropped, defaulting to Left and
    /// Right. Any other scan type drops nothing.
    /// </summary>
    private bool FilterForInputMethod(KeyEventArgs eventArgs)
    {
        if (CurrentInputMethod is InputMethodScanning)
        {
            var scanType = LWDataManager.Settings.GetEnum<InputMethodScanning.ScanType>("ScanType", InputMethodScanning.ScanType.Autoscan);
            var deviceSwitkeyKeyAsInt = LWDataManager.Settings.GetInteger("Switch1Key", (int)Keys.Left);
            var deviceSwitch1Key = (Keys)deviceSwitkeyKeyAsInt;

            // Filter out keys sent by keyboard if it matches the device switch key
            if (scanType == InputMethodScanning.ScanType.Autoscan && eventArgs.KeyCode == deviceSwitch1Key) // Only have one possible key
                return true;

            var deviceSwitch2Key = (Keys)LWDataManager.Settings.GetInteger("Switch2Key", (int)Keys.Right);

            if ((scanType == InputMethodScanning.ScanType.TwoSwitch) &&
                ((eventArgs.KeyCode == deviceSwitch1Key) || (eventArgs.KeyCode == deviceSwitch2Key))) // Filter out keys sent by keyboard if it matches the device switch keys
                return true;
        }
        
        return false;
    }

    public void Dispose()
    {
        // The delegate is cleared before unsubscribing, so no change raised during teardown is
        // relayed.
        InputMethodChanged = null;
        _mainWindowHost!.InputMethodChanged -= HandleInputMethodChanged;
    }
}
