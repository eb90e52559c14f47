/*
 * Holds the state that each main window host shares: cursor, bounds, scroll limits, the system
 * button input filter, and a pending invalidation rectangle. Invalidate builds that rectangle up
 * as a union and raises RedrawNeeded; Update(bool, HashSet) hands it to MainDC as one render
 * cycle, draws the window and then resets it. RedrawNow, RedrawNeeded and Focused are callbacks
 * that the embedding UI sets. Most input-method and page-edit hooks are empty virtual methods for
 * derived hosts to override, and several throw NotImplementedException. Disposal disposes
 * MainWindow once.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using System.Drawing;

namespace PelteMex.Rubicon.AppManager;

public abstract class MainWindowHostBase : IMainWindowHost, IDisposable
{
    /// <summary>
    /// Assigning a different cursor raises CursorChanged; assigning the same one does nothing.
    /// </summary>
    AtomCursor _cursor;
    public CursorChangedEventHandler CursorChanged;
    
    public Action<InputMethod> InputMethodChanged;
    public Action RedrawNeeded;
    public Action RedrawNow;
    public Action Focused;

    public Action DialogOpened;
    /// <summary>
    /// Created in the constructor; derived hosts change what it forwards to.
    /// </summary>
    protected readonly SystemButtonInputFilter _inputHandler;
    public abstract PageLayout GetPageLayout(DesignManager designManager);

    public IInputHandler InputHandler
    {
        get { return _inputHandler; }
    }

    public AtomDC MainDC
    {
        get;
        protected set;
    }

    public IAtomCommander AtomCommandService
    {
        get;
        protected set;
    }

    public ApplicationMode Mode
    {
        get;
        protected set;
    } = ApplicationMode.None;
    public Color BackgroundColor { get; } = Color.White;

    /// <summary>
    /// Empty means nothing is pending, and AtomDC.InvalidateAll marks a full redraw.
    /// </summary>
    Rectangle _invalidateRect = Rectangle.Empty;

    protected readonly IAppMngr _appMngr;
    protected MainWindowHostBase(IAppMngr appMngr)
    {
        _appMngr = appMngr;
        _inputHandler = new SystemButtonInputFilter();
    }

    public virtual InputMethodType InputType { get; set; }

    public bool IsPrint => false;

    public bool Capture { get; set; }

    public AtomCursor Cursor
    {
        get { return _cursor; }
        set 
        {
            if (_cursor != value)
            {
                _cursor = value;
                CursorChanged?.Invoke(_cursor);
            }
        }
    }

    public MainWindowDialogRetrievalMode DialogMode { get; set; }

    public MainWindow MainWindow { get; set; }

    public virtual bool Focus()
    {
        if (Focused != null)
            Focused();
        return true;
    }

    public virtual void OnFocus(bool focused)
    {
        MainWindow?.OnFocus(focused);
    }

    /// <summary>
    /// Asks for an immediate redraw only when a window exists and its drawing is not suspended.
    /// </summary>
    public virtual void Update()
    {
        if (MainWindow == null)
            return;

        if (MainWindow.IsDrawingSuspended() == false)
        {
            RedrawNow?.Invoke();
        }
    }
    /// <summary>
    /// Renders the full area or only the accumulated rectangle, collects the render updates, then
    /// clears the rectangle so the next cycle starts empty.
    /// </summary>
    public List<AtomRenderData> Update(bool fullRedraw, HashSet<string> lastRenderedAtoms)
    {
        MainDC.StartNewRenderCycle(fullRedraw ? AtomDC.InvalidateAll : _invalidateRect, lastRenderedAtoms);

        MainWindow.Draw(MainDC);

        var redrawList = MainDC.GetRenderUpdates();
        _invalidateRect = Rectangle.Empty;

        return redrawList;
    }


    /// <summary>
    /// Returns the current invalidation rectangle.  Used by draw 
    /// procedures that want to process only what needs updating.
    /// </summary>
    /// <returns>The current invalidation rectangle (as passed into Invalidate)</returns>
    public Rectangle GetInvalidateRect()
    {
        return _invalidateRect;
    }

    /// <summary>
    /// InvalidateAll stays in effect until the next render; otherwise areas merge, so (0,0,10,10)
    /// and (20,5,10,10) become (0,0,30,15). RedrawNeeded is raised on every call.
    /// </summary>
    public virtual void Invalidate(Rectangle rect)
    {
        if (rect == AtomDC.InvalidateAll)
        {
            _invalidateRect = AtomDC.InvalidateAll;
        }
        else if (_invalidateRect != AtomDC.InvalidateAll)
        {
            if (_invalidateRect.IsEmpty)
            {
                _invalidateRect = rect;
            }
            else
            {
                _invalidateRect = Rectangle.Union(_invalidateRect, rect);
            }
        }

        RedrawNeeded?.Invoke();
    }

    /// <summary>
    /// The base host uses one coordinate space for client and screen, so both conversions return
    /// the point unchanged.
    /// </summary>
    public virtual Point PointToClient(Point p)
    {
        return p;
    }

    public virtual Point PointToScreen(Point p)
    {
        return p;
    }

    public virtual void ResetInputMethod()
    {
    }

    public virtual void ResetInputMethod(ScreenModelFlags flags)
    {
    }

    public virtual void SuspendInputMethod()
    {
    }

    public virtual void ResumeInputMethod(bool rebuild)
    {
    }

    /// <summary>
    /// With no input method, the base host always reports itself as suspended.
    /// </summary>
    public virtual bool IsInputMethodSuspended()
    {
        return true;
    }

    public virtual void OnPrePageEdit(Page page, string name)
    {
    }

    public virtual void OnPostPageEdit(Page page, string name)
    {
    }

    public virtual void UpdateScreen()
    {

    }

    public virtual void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
    {
    }

    public virtual void CancelLastDragDrop()
    {
        throw new NotImplementedException();
    }

    public virtual void UpdateMousePosition(MouseEventArgs e)
    {
    }

    public virtual void SetDialogReturn(DialogReturn dialogReturn)
    {
        throw new NotImplementedException();
    }

    public virtual void CompleteOpenEditInPlace(bool canEdit)
    {
    }

    public virtual void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC)
    {

    }

    public virtual IAsyncResult BeginInvoke(Delegate method)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Switching to Standard and back makes an overriding setter discard the current method and
    /// build a fresh one of the same type.
    /// </summary>
    public virtual void ReloadInputMethod()
    {
        var inputType = InputType;
        InputType = InputMethodType.Standard;
        InputType = inputType;
    }

    public MpsManager ProjectManager { get; set; }

    public virtual bool OnIdle()
    {
        return false;
    }

    public virtual bool IsIdleBlocked => false;

    /// <summary>
    /// Bounds is always updated, but the window's box is replaced and a full redraw requested only
    /// when the size changed; MainWindow must not be null.
    /// </summary>
    public virtual void OnSizeChange(Size size)
    {
        var rect = new Rectangle(Point.Empty, size);

        Bounds = rect;

        if (MainWindow.BoundingBox != rect)
        {
            MainWindow.BoundingBox = rect;
            Invalidate(AtomDC.InvalidateAll);
        }
    }

    public Rectangle Bounds { get;set; }
    public virtual InputMethod CurrentInputMethod { get; }

    /// <summary>
    /// Scroll offsets stay between the negative overflow and zero: content 800 wide in 500 bounds
    /// gives a limit of -300, so 50 becomes 0, -400 becomes -300 and -100 stays. Content no larger
    /// than the bounds, or of zero size, forces 0.
    /// </summary>
    public void ValidateScrollBounds(ref Point scroll)
    {
        //limit scrolling
        Size sz = MainWindow.GetScrollSize();
        Size scrollMax = new Size(Math.Min(0, -(sz.Width - Bounds.Width)), Math.Min(0, -(sz.Height - Bounds.Height)));
        //constrain X
        if (sz.Width == 0 || scroll.X > 0)
        {
            scroll.X = 0;
        }
        else if (scroll.X < scrollMax.Width)
        {
            scroll.X = scrollMax.Width;
        }
        if (sz.Height == 0 || scroll.Y > 0)
        {
            scroll.Y = 0;
        }
        else if (scroll.Y < scrollMax.Height)
        {
            scroll.Y = scrollMax.Height;
        }
    }

    #region IDisposable Support
    /// <summary>
    /// _disposedValue makes repeated calls harmless; MainWindow is disposed and cleared only on the
    /// first explicit dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                MainWindow?.Dispose();
                MainWindow = null;
            }
            _disposedValue = true;
        }
    }

    bool _disposedValue = false;
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
