/*
 * Implements IMainWindowHost with no window behind it, for printing. IsPrint is always true and
 * Mode is fixed at construction. Point conversions return their input, and input, focus,
 * invalidation and editing callbacks do nothing. MainWindow and ProjectManager are plain settable
 * properties with no defaults.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.AtlasCore.Base.Input;

namespace PelteMex.Rubicon.Printing
{
    internal class PrintMainWndHost : IMainWindowHost
    {
        public void Dispose()
        {
        }

        public InputMethodType InputType { get; set; }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ApplicationMode Mode { get; }

        public bool IsPrint => true;

        public bool Capture { get; set; }

        public AtomCursor Cursor { get; set; }

        public MainWindowDialogRetrievalMode DialogMode { get; set; }

        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Never assigned, so it is always the default Color value, Color.Empty.
        /// </summary>
        public Color BackgroundColor { get; }

        public ProjectSys.MpsManager ProjectManager { get; set; }

        public PrintMainWndHost(ApplicationMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Reports success without moving any focus.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        public void OnFocus(bool focused)
        {
        }

        public void Update()
        {
        }

        /// <summary>
        /// Always empty, so there is never a pending region to redraw.
        /// </summary>
        public Rectangle GetInvalidateRect()
        {
            return Rectangle.Empty;
        }

        public void Invalidate(Rectangle rect)
        {
        }

        /// <summary>
        /// There is no window, so client and screen coordinates are the same point.
        /// </summary>
        public Point PointToClient(Point p)
        {
            return p;
        }

        public Point PointToScreen(Point p)
        {
            return p;
        }

        public void ResetInputMethod()
        {
        }

        public void SuspendInputMethod()
        {
        }

        public void ResumeInputMethod(bool rebuild)
        {
        }

        /// <summary>
        /// Input is always reported as suspended, even though the suspend and resume calls do
        /// nothing.
        /// </summary>
        public bool IsInputMethodSuspended()
        {
            return true;
        }

        public void OnPrePageEdit(Page page, string name)
        {
        }

        public void OnPostPageEdit(Page page, string name)
        {
        }

        public void UpdateScreen()
        {
        }

        public void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
        {
        }

        public void CancelLastDragDrop()
        {
        }

        public void UpdateMousePosition(MouseEventArgs e)
        {
        }

        public void SetDialogReturn(Interfaces.DialogReturn dialogReturn)
        {
        }

        public void CompleteOpenEditInPlace(bool canEdit)
        {
        }

        public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC)
        {
        }

        /// <summary>
        /// Cross-thread invocation is not offered by this host; every caller gets
        /// NotSupportedException.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method)
        {
            throw new NotSupportedException();
        }

        public void ReloadInputMethod()
        {
            
        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool OnIdle()
        {
            return false;
        }
    }
}
