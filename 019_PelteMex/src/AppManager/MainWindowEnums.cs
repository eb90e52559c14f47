/*
 * Gives the result of a main-window change, and the source main windows retrieve dialogs from.
 */
namespace PelteMex.AppManager
{
    public enum MainWindowChangeResult
    {
        None,
        AtomDcCreated
    }

    public enum MainWindowDialogRetrievalMode
    {
        Defer,
        Windows,
        System
    }
}
