using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Shows the scanning menu through the input manager: the page draws the menu items it
/// registered for each scan action, the helper highlights them, and the page's menu picks come
/// back as scan actions.
/// </summary>
internal class ScanningHelper : IScanningHelper
{
    private readonly IScreenModelHelper _screenModelHelper = new InputHelper();
    private HighlightStyle _highlightStyle;
    private Color _highlightColor;

    public ScanningHelper()
    {
        InputManager.Instance.OnScanMenuAction += action => OnScanAction?.Invoke(action);
    }

    public event Action<InputMethodScanning.ScanAction>? OnScanAction;

    /// <summary>
    /// The item speaks the audio cue the page registered for the action, or the action's name.
    /// </summary>
    public InputMethodScanning.ScanMenuItem GetMenuItem(InputMethodScanning.ScanAction scanAction)
    {
        var registered = InputManager.Instance.GetScanMenuItem(scanAction);
        return new InputMethodScanning.ScanMenuItem(scanAction,
            string.IsNullOrEmpty(registered?.AudioCue) ? scanAction.ToString() : registered.AudioCue);
    }

    /// <summary>
    /// No items hides the menu.
    /// </summary>
    public void ShowMenu(List<InputMethodScanning.ScanMenuItem>? itemsToShow, int xPos, int yPos)
    {
        bool Shows(InputMethodScanning.ScanAction action) => itemsToShow?.Any(i => i?.Action == action) ?? false;
        InputManager.Instance.ToggleScanMenu(Shows(InputMethodScanning.ScanAction.Up), Shows(InputMethodScanning.ScanAction.Reset),
            Shows(InputMethodScanning.ScanAction.Cancel), xPos, yPos);
    }

    public void HighlightMenuItem(InputMethodScanning.ScanMenuItem item, bool highlightEnabled, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
    {
        _highlightStyle = highlightStyle;
        _highlightColor = highlightColor;
        if (InputManager.Instance.GetScanMenuItem(item.Action) is { } screenItem)
            _screenModelHelper.HighlightScreenModelItem(screenItem, highlightEnabled, highlightStyle, highlightColor, isZoomed);
    }

    /// <summary>
    /// Zooms the highlighted item with the style and colour of its last highlight.
    /// </summary>
    public void ZoomMenuItem(InputMethodScanning.ScanMenuItem item, bool zoomEnabled)
    {
        if (InputManager.Instance.GetScanMenuItem(item.Action) is { } screenItem)
            _screenModelHelper.HighlightScreenModelItem(screenItem, true, _highlightStyle, _highlightColor, zoomEnabled);
    }

    public void PartiallySelectMenuItem(InputMethodScanning.ScanMenuItem item, int percentageSelected)
    {
        if (InputManager.Instance.GetScanMenuItem(item.Action) is { } screenItem)
            _screenModelHelper.ShowPendingSelection(screenItem, (ushort)Math.Clamp(percentageSelected, 0, 100), _highlightColor);
    }
}
