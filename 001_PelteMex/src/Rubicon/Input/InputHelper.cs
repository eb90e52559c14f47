/*
 * Turns highlight and pending-selection requests for screen-model items, atoms and arbitrary
 * screen rectangles into commands sent through the static AtomCommander. Each method returns false
 * and sends nothing while no commander is set. Otherwise it builds one command, sends it without
 * checking the send call's result, and returns true. So true means only that the command was
 * handed off.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Rubicon.Input;

internal class InputHelper : IScreenModelHelper
{
    public static IAtomCommander? AtomCommander { get; set; }
    public static IInputCommander? InputCommander { get; set; }

    public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
    {
        if (AtomCommander == null)
            return false;

        // Items are identified to the receiver by their ExternalId. HighlightAtom below uses an
        // atom's UniqueId instead.
        var HighlightCommand = new HighlightCommand(item.ExternalId, highlightOn, highlightColor, highlightStyle, isZoomed);
        AtomCommander.SendCommandAsync(HighlightCommand);

        return true;
    }

    public bool HighlightAtom(PelteMex.Atom.Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
    {
        if (AtomCommander == null)
            return false;

        HighlightCommand highlightCommand = new HighlightCommand(item.UniqueId, highlightOn, highlightColor, highlightStyle, isZoomed);
        AtomCommander.SendCommandAsync(highlightCommand);
        
        return true;
    }

    /// <summary>
    /// Wraps the single rectangle in a one-element array so that the border shrinking in the array
    /// overload applies here too.
    /// </summary>
    public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious)
    {
        return HighlightArbitraryScreenArea(new[] { area }, highlightColor, removePrevious);
    }

    public bool HighlightArbitraryScreenArea(Rectangle[]? areas, Color highlightColor, bool removePrevious)
    {
        if (AtomCommander == null)
            return false;
        ArbitraryHighlightsCommand? highlightCommand = null;

        // A null array is passed through as null without shrinking, and the command is still sent.
        if (areas == null)
        {
            highlightCommand = new ArbitraryHighlightsCommand(null, highlightColor, removePrevious);
        }
        else
        {
            // Atom is crashing because the height was the same as the page height, so we're shrinking the dimensions 
            // a bit with this border size.
            var borderSize = 2;
            var newAreas = new AtomRect[areas.Length];
            for (var i = 0; i < areas.Length; i++)
            {
                // Each rectangle is inset by borderSize on every side. For example, (X 10, Y 20, W
                // 100, H 50) becomes (12, 22, 96, 46). Rectangles narrower or shorter than 4 end
                // up with a negative width or height, because nothing here clamps them.
                var area = new AtomRect(areas[i]);
                area.Height -= borderSize * 2;
                area.Width -= borderSize * 2;
                area.X += borderSize;
                area.Y += borderSize;
                newAreas[i] = area;
            }
            highlightCommand = new ArbitraryHighlightsCommand(newAreas, highlightColor, removePrevious);
        }
        AtomCommander.SendCommandAsync(highlightCommand);
        return true;
    }

    public bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor)
    {
        if (AtomCommander == null)
            return false;

        // The feedback style is read fresh on every call through
        // EyeTrackingSettings.Factory(null). Percentage is passed on unchanged, with no range
        // check here.
        var pendingSelectionCommand = new PendingSelectionCommand(item.ExternalId, percentage, highlightColor,
            EyeTrackingSettings.Factory(null).GetFeedbackStyle());
        AtomCommander.SendCommandAsync(pendingSelectionCommand);

        return true;
    }
}
