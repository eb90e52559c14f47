namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// Page database add/duplicate/delete operations. Does not touch the open MPS load or the Mouse.
/// Callers acquire write lock via IActivityLoader.AcquireWriteLockIfOpen.
/// </summary>
public interface IPageRecordService
{
    /// <summary>
    /// Callers should hold the lock from IActivityLoader.AcquireWriteLockIfOpen around this call
    /// and the other page calls.
    /// </summary>
    Atom.Page AddPage(Atom.MainWindow mainWindow, string name, int width, int height);

    Atom.Page DuplicatePage(Atom.MainWindow mainWindow, int pageId, string name);

    /// <summary>
    /// The result reports whether the page was deleted, so check it before updating anything that
    /// refers to the page.
    /// </summary>
    bool DeletePage(int pageId);

    void RemoveProject(int projectId);
}
