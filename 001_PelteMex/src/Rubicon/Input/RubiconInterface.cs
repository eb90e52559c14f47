using System;
using System.Threading.Tasks;
using PelteMex;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Rubicon;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Drag source tags; these strings are compared by value.
    /// </summary>
    public static class DragItemSources
    {
        #region Public Fields

        public const string Media = "dragsource/Media";
        public const string Symbol = "dragsource/Symbol";
        public const string Web = "dragsource/Web";

        #endregion
    }


    /// <summary>
    /// Drag item type tags; these strings are compared by value.
    /// </summary>
    public static class DragItemTypes
    {
        #region Public Fields

        public const string Symbol = "draggable/Symbol";
        public const string Image = "draggable/Image";
        public const string Video = "draggable/Video";

        #endregion
    }

    /// <summary>
    /// How a gaze selection is confirmed.
    /// </summary>
    public enum EyeTrackingActivationMethod
    {
        None,
        Dwell,
        Switch,
        // The names the gaze host uses: looking at an item for the dwell time selects it; looking at it
        // for the switch wait time makes a switch press select it.
        GazeDwell = Dwell,
        SwitchDwell = Switch
    }

    /// <summary>
    /// Feedback shown while dwelling.
    /// </summary>
    public enum EyeTrackingFeedbackType
    {
        Clock,
        ShrinkingDot,
        Invisible
    }

    /// <summary>
    /// Used only with the ShrinkingDot feedback.
    /// </summary>
    public enum EyeTrackingFeedbackDotSize
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// Receives the full settings after any change.
    /// </summary>
    public delegate void EyeTrackingSettingsChangedHandler(EyeTrackingSettings settings);

    /// <summary>
    /// Delegate defining a list of subscribers interested in knowing whether
    ///     a given atom is in the process of being highlighted
    /// </summary>
    public delegate void HighlightEventHandler(bool highlightOn, Color highlightColor, HighlightStyle highlightStyle, bool isZoomed);

    /// <summary>
    /// Defines system input that Rubicon is interested in recieving
    /// </summary>
    [RubiconObjectProxyable]
    public interface IInputInterface
    {
        /// <summary>
        /// The drag calls are async because handling a drop may load content.
        /// </summary>
        Task DragDrop(MouseEvent e, DragItem dragItem);

        Task DragEnter(MouseEvent e, DragItem dragItem);

        Task DragLeave(MouseEvent e, DragItem dragItem);

        Task DragOver(MouseEvent e, DragItem dragItem);

        /// <summary>
        /// Key Commands
        /// </summary>
        void KeyDown(KeyboardEvent e);

        void KeyUp(KeyboardEvent e);

        /// <summary>
        /// Mouse Commands
        /// </summary>
        void MouseDoubleClick(MouseEvent e);

        void MouseDown(MouseEvent e);

        void MouseMove(MouseEvent e);

        void MouseUp(MouseEvent e);

        /// <summary>
        /// System Button Commands
        /// </summary>
        void SysButtonDown(SysButton e);

        void SysButtonUp(SysButton e);

        void UpdateKeyState(KeyStateEvent e);

        /// <summary>
        /// Pair with ResumeInput; input stays off until then.
        /// </summary>
        void SuspendInput();

        void ResumeInput();

        InputMethod CurrentInputMethod { get; }

        /// <summary>
        /// A settable Action, so assigning it replaces any earlier handler.
        /// </summary>
        Action<InputMethod> InputMethodChanged { get; set; }
    }

    public delegate void InputInterfaceChangedHandler();

    /// <summary>
    /// Tracks which modifier keys are down, from key state events.
    /// </summary>
    public interface IKeyboardStateTracker
    {
        void Update(KeyStateEvent keyStateEvent);
        Keys ModifierKeys { get; }
    }

    /// <summary>
    /// Tracks the last mouse position and buttons, from mouse events.
    /// </summary>
    public interface IMouseStateTracker
    {
        void Update(MouseEvent mouseEvent);

        Point Position { get; }

        MouseButtons MouseButtons { get; }
    }

    /// <summary>
    /// percentSelected runs toward 100 as a dwell completes.
    /// </summary>
    public delegate void PendingSelectionEventHandler(int percentSelected, PendingSelectionStyle pendingSelectionStyle);

    /// <summary>
    /// The flags choose which scan menu buttons are shown at the given position.
    /// </summary>
    public delegate void ShowScanMenuHandler(bool showBack, bool showReset, bool showCancel, int xPos, int yPos);
}
