namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Describes the current status of some content.
    /// </summary>
    public enum AtomContentProgressState
    {
        /// <summary>
        /// Indicates that the content for an atom is currently loading.
        /// </summary>
        InProgress,
        /// <summary>
        /// Indicates that the content for an atom completed loading.
        /// </summary>
        Complete,
        /// <summary>
        /// Indicates that the content for an atom encountered an issue while loading.
        /// </summary>
        Error
    }
}
