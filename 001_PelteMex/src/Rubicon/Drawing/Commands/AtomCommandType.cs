namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// None is 0, so an unset command type is read as invalid.
    /// </summary>
    public enum AtomCommandType
    {
        /// <summary>
        /// An invalid command type has been issued.
        /// </summary>
        None = 0,
        /// <summary>
        /// The current page has been hovered over with the mouse.
        /// </summary>
        Hover,
        /// <summary>
        /// A selection has been made.
        /// </summary>
        Selected,
        /// <summary>
        /// A mouse down move command.
        /// </summary>
        Move,
        /// <summary>
        /// A mouse drag selection command.
        /// </summary>
        Marquee,
        /// <summary>
        /// A mouse move command.
        /// </summary>
        MoveTarget,
        /// <summary>
        /// A command to display the menu
        /// </summary>
        ShowPopupMenu,
        /// <summary>
        /// The command to execute when a video verb is executed
        /// </summary>
        VideoCommand,
        /// <summary>
        ///     Command to show the symbol replacement window
        /// </summary>
        ShowSymbolWindowCommand,
        /// <summary>
        /// Command used to create a freeform (SpongeBender).
        /// </summary>
        FreeformCreationCommand,
        /// <summary>
        /// Command to return progress for content.
        /// </summary>
        ContentProgress,
        /// <summary>
        /// Command to issue scan commands
        /// </summary>
        ScanTool,
        /// <summary>
        /// Command to spray a full page
        /// </summary>
        Spray,
        /// <summary>
        /// Command to toggle highlight on or off
        /// </summary>
        Highlight,
        /// <summary>
        /// Command indicating a receiver mode zoom operation
        /// </summary>
        Zoom,
        /// <summary>
        /// Draw the pending selection indicator.
        /// </summary>
        PendingSelection,
        /// <summary>
        /// Set highlights on arbitrary atoms
        /// </summary>
        ArbitraryHighlights
    }
}
