namespace Boardmaker.Editor.Services.AppMenu
{
    /// <summary>
    /// A single entry of the cross-platform menu.
    /// </summary>
    public class AppMenuItemState
    {
        /// <summary>
        /// Only the platform layer reads this flag; it is not checked before a command fires.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Sent back to JS in appMenuCommand, so the ids should be unique within one list.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;
    }
}
