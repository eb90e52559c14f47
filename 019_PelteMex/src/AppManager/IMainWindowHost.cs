/*
 * Declares what a main-window host provides: its mode, print state, mouse capture and cursor,
 * painting and coordinate conversion, control of the input method, page-edit notifications, and
 * idle processing. It extends IDisposable, so whoever owns a host must dispose it.
 */
using System;
using ProjectSys;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;

namespace PelteMex.AppManager
{
    public interface IMainWindowHost : IDisposable
    {
        InputMethodType InputType { get; set; }
        ApplicationMode Mode { get; }
        bool IsPrint { get; }
        bool Capture { get; set; }
        PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.AtomCursor Cursor { get; set; }
        MainWindowDialogRetrievalMode DialogMode { get; set; }
        MainWindow MainWindow { get; }
        System.Drawing.Color BackgroundColor { get; }

        bool Focus();
        void OnFocus(bool focused);
        void Update();
        System.Drawing.Rectangle GetInvalidateRect();
        void Invalidate(System.Drawing.Rectangle rect);
        System.Drawing.Point PointToClient(System.Drawing.Point p);
        System.Drawing.Point PointToScreen(System.Drawing.Point p);
        void ResetInputMethod();
        /// <summary>
        /// SuspendInputMethod, ResumeInputMethod and IsInputMethodSuspended work together. Resume
        /// takes a rebuild flag, and the query reports the current suspended state.
        /// </summary>
        void SuspendInputMethod();
        void ResumeInputMethod(bool rebuild);
        bool IsInputMethodSuspended();
        /// <summary>
        /// OnPrePageEdit and OnPostPageEdit take the same page and name, one before an edit of that
        /// page and one after it.
        /// </summary>
        void OnPrePageEdit(Page page, string name);
        void OnPostPageEdit(Page page, string name);
        void UpdateScreen();
        void OnChildTransformChanged(Atom.Atom child, AtomTransformType type);
        void CancelLastDragDrop();
        void UpdateMousePosition(PelteMex.AtlasCore.Base.Input.MouseEventArgs e);
        void SetDialogReturn(DialogReturn dialogReturn);
        void CompleteOpenEditInPlace(bool canEdit);
        void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC);
        IAsyncResult BeginInvoke(Delegate method);
        void ReloadInputMethod();
        MpsManager ProjectManager { get; }
        /// <summary>
        /// Returns a bool to the caller of the idle pass.
        /// </summary>
        bool OnIdle();
    }
}
