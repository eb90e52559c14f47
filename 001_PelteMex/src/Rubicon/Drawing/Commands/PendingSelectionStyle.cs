namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Describes how to display a pending selection.
    /// </summary>
    public enum PendingSelectionStyle
    {
        /// <summary>
        /// Show a clock icon.
        /// </summary>
        Clock = 0,
        /// <summary>
        /// Show a small size dot.
        /// </summary>
        SmallDot,
        /// <summary>
        /// Show a medium size dot.
        /// </summary>
        MediumDot,
        /// <summary>
        /// Show a large size dot.
        /// </summary>
        LargeDot,
        /// <summary>
        /// Show an invisible pending selection indicator.
        /// </summary>
        Invisible,
        /// <summary>
        /// Show the item highlighted while the selection is pending.
        /// </summary>
        Highlighted
    }
}
