/*
 * Stands in for a main-window host that has no real window behind it. Auto-property setters store
 * values for later reads, while event hooks and input-method calls do nothing. Queries return
 * fixed answers (false, an empty rectangle, null), and coordinate conversions return points
 * unchanged. Mode stays Design and BeginInvoke throws, so callers that marshal work onto a UI
 * thread can't rely on this host.
 */
using PelteMex.Atom;
using PelteMex.AppManager;
using System;
using System.Drawing;
using ProjectSys;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.Core;

namespace PelteMex.AtlasCore.NetStandard.AppManager
{
    public class BasicMainWndHost : IMainWindowHost, IDisposable
    {		
        /// <summary>
        /// The host holds no resources, so Dispose has nothing to release and may be called any
        /// number of times.
        /// </summary>
        public void Dispose()
        {
        }

        #region IMainWindowHost Members

        public InputMethodType InputType { get; set; }

        /// <summary>
        /// The property is get-only with an initializer, so every instance stays in Design mode for
        /// its whole life.
        /// </summary>
        public ApplicationMode Mode { get; } = ApplicationMode.Design;

        public bool IsPrint
        {
            get
            { 
                return false;
            }
        }

        public bool Capture { get; set; }

        public AtomCursor Cursor { get; set; }

        public MainWindowDialogRetrievalMode DialogMode { get; set; }

        public PelteMex.Atom.MainWindow MainWindow { get; set; }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Returns false to report that focus was not taken, since there is no window to focus.
        /// </summary>
        public bool Focus()
        {
        	return false;
        }

        public void OnFocus(bool focus)
        {

        }

        public void Update()
        {
        }

        /// <summary>
        /// Rectangle.Empty (0,0,0,0) tells callers that no region is waiting to be redrawn.
        /// </summary>
        public Rectangle GetInvalidateRect()
        {
            return Rectangle.Empty;
        }

        public void Invalidate(Rectangle rect)
        {
        }

        /// <summary>
        /// Client and screen coordinates are treated as the same, so (10, 20) maps to (10, 20), and
        /// PointToScreen reverses it exactly.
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
        /// Stays false even after SuspendInputMethod, because the suspension is never recorded.
        /// </summary>
        public bool IsInputMethodSuspended()
        {
            return false;
        }

        /// <summary>
        /// Call when a page is about to be modified
        /// </summary>
        /// <param name="page"></param>
        /// <param name="name"></param>
        public void OnPrePageEdit(Page page, string name)
        {
        }

        /// <summary>
        /// Call when a page is done being modified
        /// </summary>
        /// <param name="page"></param>
        /// <param name="name"></param>
        public void OnPostPageEdit(Page page, string name)
        {
        }

        public void UpdateScreen()
        {
        }

        public void OnChildTransformChanged(PelteMex.Atom.Atom child, AtomTransformType type)
        {
        }

        public void CancelLastDragDrop()
        {
        }

        public void UpdateMousePosition(MouseEventArgs e)
        {
        }

        public void SetDialogReturn(DialogReturn dialogReturn)
        {
        }

        /// <summary>
        /// Use to complete step 2 of OpenEditInPlace
        /// </summary>
        /// <param name="canEdit">auth manager recommends editing</param>
        public void CompleteOpenEditInPlace(bool canEdit)
        {
        }

        public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC)
        {
        }

        /// <summary>
        /// Throws NotSupportedException instead of queuing the delegate, so callers must run the
        /// work directly.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method)
        {
            throw new NotSupportedException();
        }

        public void ReloadInputMethod()
        {
        }

        /// <summary>
        /// Used for extracting and/or adding indexes and history.
        /// </summary>
        public MpsManager ProjectManager
        {
            // Always null, so callers must check for null before they use it.
            get { return null; }
        }

        public bool OnIdle()
        {
            return false;
        }

        #endregion

    }
}
