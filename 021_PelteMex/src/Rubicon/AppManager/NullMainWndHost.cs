using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.Rubicon.AppManager;

/// <summary>
/// The converter "UI" host that is not really a UI: the headless conversion path has no window to draw into.
/// Every member does nothing, answers neutrally, or returns a static constant.
/// </summary>
public class NullMainWndHost : IMainWindowHost, IDisposable
{
    /// <summary>Frees host resources; the null host owns none.</summary>
    public void Dispose()
    {
    }

    /// <inheritdoc />
    /// <remarks>No input device exists in the converter harness; the stored value is returned only so a caller that sets and reads it back sees consistent state.</remarks>
    public InputMethodType InputType { get; set; }

    /// <inheritdoc />
    /// <remarks>Targets no window whose mode could change; the stored value is returned only so a caller that sets and reads it back sees consistent state.</remarks>
    public ApplicationMode Mode { get; set; }

    /// <inheritdoc />
    /// <remarks>There is no print pipeline to flag.</remarks>
    public bool IsPrint => false;

    /// <inheritdoc />
    /// <remarks>Capture is a live-AAC concern; the stored flag is returned only so a caller that sets and reads it back sees consistent state.</remarks>
    public bool Capture { get; set; }

    /// <inheritdoc />
    /// <remarks>Dialog retrieval belongs to a real dialog pipeline; the stored mode is returned only so a caller that sets and reads it back sees consistent state.</remarks>
    public MainWindowDialogRetrievalMode DialogMode { get; set; }

    /// <inheritdoc />
    /// <remarks>There is no window; the null host has none to supply, so it yields <c>null</c>.</remarks>
    public MainWindow MainWindow { get; }

    /// <summary>Supplies the neutral background a rendered page composites onto (<see cref="Color.White"/>).</summary>
    /// <value>The white background color.</value>
    public Color BackgroundColor => Color.White;

    /// <inheritdoc />
    /// <remarks>There is no window to take input focus; the call always reports success.</remarks>
    public bool Focus() => true;

    /// <inheritdoc />
    /// <remarks>Focus changes are live-AAC events; the converter never receives one.</remarks>
    public void OnFocus(bool focused)
    {
    }

    /// <inheritdoc />
    /// <remarks>Reconciles the host's on-screen state against the loaded document; with no page to track, there is nothing to reconcile.</remarks>
    public void Update()
    {
    }

    /// <inheritdoc />
    /// <remarks>There is no window to invalidate; an empty rectangle is the neutral answer.</remarks>
    public Rectangle GetInvalidateRect() => Rectangle.Empty;

    /// <inheritdoc />
    /// <remarks>There is no window to invalidate, so there is nothing to redraw.</remarks>
    public void Invalidate(Rectangle rect)
    {
    }

    /// <inheritdoc />
    /// <remarks>There is no window to measure from, so the point comes back unchanged.</remarks>
    public Point PointToClient(Point p) => p;

    /// <inheritdoc />
    /// <remarks>There is no window to measure from, so the point comes back unchanged.</remarks>
    public Point PointToScreen(Point p) => p;

    // Input method is a live-AAC concern; the converter has no IME.
    /// <inheritdoc />
    /// <remarks>No input method exists in the converter harness, so there is nothing to reset.</remarks>
    public void ResetInputMethod()
    {
    }

    /// <inheritdoc />
    /// <remarks>No input method exists in the converter harness, so there is nothing to suspend.</remarks>
    public void SuspendInputMethod()
    {
    }

    /// <inheritdoc />
    /// <remarks>Takes no <paramref name="rebuild"/> action; input methods are a live-AAC concern with no IME here.</remarks>
    public void ResumeInputMethod(bool rebuild)
    {
    }

    /// <inheritdoc />
    /// <remarks>Always reports suspended (returns <c>true</c>), since no input method is ever active in the converter harness.</remarks>
    public bool IsInputMethodSuspended()
    {
        // Reporting suspended keeps callers from trying to drive an input method that does not
        // exist.
        return true;
    }

    /// <inheritdoc />
    /// <remarks>Page-edit session tracking belongs to a real dialog pipeline; the converter never runs an edit session, so nothing is recorded.</remarks>
    public void OnPrePageEdit(Page page, string name)
    {
    }

    /// <inheritdoc />
    /// <remarks>Page-edit session tracking belongs to a real dialog pipeline; the converter never runs an edit session, so nothing is recorded.</remarks>
    public void OnPostPageEdit(Page page, string name)
    {
    }

    /// <inheritdoc />
    /// <remarks>Redraws the visible window; the converter has no window to redraw.</remarks>
    public void UpdateScreen()
    {
    }

    /// <inheritdoc />
    /// <remarks>There is no radial menu to reload, so there is nothing to update.</remarks>
    public void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type)
    {
    }

    /// <inheritdoc />
    /// <remarks>There is no drag-and-drop operation to cancel in the converter harness.</remarks>
    public void CancelLastDragDrop() { }
    /// <inheritdoc />
    /// <remarks>Mouse position has no meaning in the converter harness; discarding it keeps the path inert.</remarks>
    public void UpdateMousePosition(MouseEventArgs e) { }
    /// <inheritdoc />
    /// <remarks>There is no dialog to return a value to, so the null host discards the result.</remarks>
    public void SetDialogReturn(DialogReturn dialogReturn) { }

    /// <inheritdoc />
    /// <remarks>Edit-in-place is a live-AAC concern; the converter has no edit session to complete.</remarks>
    public void CompleteOpenEditInPlace(bool canEdit)
    {
    }

    /// <inheritdoc />
    /// <remarks>Layout width changes are a live-AAC concern; the converter never reports one.</remarks>
    public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC)
    {
    }

    /// <inheritdoc />
    /// <remarks>There is no owning thread to marshal work onto; when a synchronization context is current, the delegate is sent through it from a thread-pool task, otherwise <c>null</c> is returned.</remarks>
    public IAsyncResult? BeginInvoke(Delegate method)
    {
        // Captured on the calling thread, because the thread-pool task would see no current
        // context of its own.
        var context = SynchronizationContext.Current;
        // Send blocks the pool thread until the delegate runs on the context; the returned task
        // completes after that.
        return context == null ? null : Task.Run(() => context.Send(
            _ => { method.DynamicInvoke(); },
            null));
    }

    /// <inheritdoc />
    /// <remarks>The OS input method is a live-AAC concern with no IME in the converter harness, so there is nothing to reload.</remarks>
    public void ReloadInputMethod()
    {
    }

    /// <inheritdoc />
    /// <remarks>The converter harness has no project manager; the null host yields <c>null</c>.</remarks>
    public MpsManager ProjectManager { get; }

    /// <inheritdoc />
    /// <remarks>There is no idle work in the converter harness, so nothing is performed and the call always returns <c>true</c>.</remarks>
    public bool OnIdle()
    {
        // Returning true reports that idle processing finished without pending work.
        return true;
    }

    /// <summary>
    /// The mouse cursor shape; stored and returned only, because the converter
    /// has no window to control a cursor of.
    /// </summary>
    /// <value>
    /// The default cursor unless a caller sets another.
    /// </value>
    public AtomCursor Cursor { get; set; } = global::AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Default;
}
