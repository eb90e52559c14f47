/*
 * Forwards every Show overload to a single static IMessageBoxService, so SetShower must run before
 * any Show call; a later SetShower replaces the earlier service.
 */
namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    using PelteMex.Interfaces;
    
    /// <summary>
    /// Displays a message box that can contain text, title, and pushbuttons.
    /// </summary>
    public static class MessageBox
    {
        private static IMessageBoxService _messageBoxService;

        public static void SetShower(IMessageBoxService service)
        {
            _messageBoxService = service;
        }

        public static DialogReturn Show(string text) => _messageBoxService.Show(text);

        /// <summary>
        /// With no extra arguments, customButtonLabels arrives as an empty array, which is passed
        /// to the service unchanged.
        /// </summary>
        public static DialogReturn Show(string text, string caption, MessageBoxButtons buttons, params string[] customButtonLabels)
            => _messageBoxService.Show(text, caption, buttons, customButtonLabels);

        public static DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => _messageBoxService.Show(text, caption, buttons, icon);
    }
}
