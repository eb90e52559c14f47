/*
 * Hosts the main window and connects its mode handlers, its active input method and the per-page
 * undo stacks kept by OpenPageManager. The constructor always registers the Use handler, adds the
 * Design handler only when a DesignManager is given, and subscribes to undo stack creation and
 * removal. CreateMainWindow must run next: it creates MainWindow and its drawing context, hooks
 * page and popup events, gives each handler the commander and window target, and starts the first
 * mode. Later switches go through ChangeApplicationMode, which closes pages and clears tracked
 * pages before OnModeChanged stops the old handler, picks an input type and starts the new one.
 * Input is routed through _inputHandler to the input method when one exists, and straight to the
 * current mode handler otherwise.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;
using System.Collections.Generic;
using System.Drawing;
using ProjectSys;

namespace PelteMex.Rubicon.AppManager;

public class MainWindowHost : MainWindowHostBase
{
    /// <summary>
    /// Raised after the base class has handled a child transform change, with empty event args.
    /// </summary>
    public event System.EventHandler ChildTransformChanged;

    /// <summary>
    /// Holds the Design-mode pages and their undo stacks; ChangeApplicationMode empties it on every
    /// switch.
    /// </summary>
    private readonly OpenPageManager _openPageManager;

    public MainWindowHost(MpsManager projectManager, IAppMngr appMngr, DesignManager designManager, OpenPageManager openPageManager, ITranslationService translationService, IPopupMenuService popupMenuService) : base(appMngr)
    {
        ProjectManager = projectManager;

        _openPageManager = openPageManager;

        AppModeHandlers = new Dictionary<ApplicationMode, AppModeHandler>();
        // Without a DesignManager there is no Design entry, so
        // AppModeHandlers[ApplicationMode.Design] would throw KeyNotFoundException.
        if (designManager != null)
        {
            AppModeHandlers.Add(ApplicationMode.Design, new DesignMode(this, _appMngr.AppUI, designManager, _appMngr.SettingsCache, _openPageManager, translationService, popupMenuService));
        }
        AppModeHandlers.Add(ApplicationMode.Use, new UseMode(this));

        // Lets the host attach to each new page's undo stack and detach when it goes away; Dispose
        // removes both subscriptions.
        _openPageManager.UndoRedoStackCreated += HandleUndoStackCreated;
        _openPageManager.UndoRedoStackRemoved += HandleUndoStackRemoved;
    }

    /// <summary>
    /// MainWindow is null until this runs, so input and idle handling depend on it being called
    /// after the constructor.
    /// </summary>
    public void CreateMainWindow(MpsContext projectContext, ITextMeasurementService textMeasurementSerivce, IAtomCommander atomCommanderService, ApplicationMode mode)
    {
        MainDC = new AtomDC(textMeasurementSerivce);
        MainWindow = new MainWindow(_appMngr, projectContext, this, MainDC);

        AtomCommandService = atomCommanderService;
        MainWindow.PrePageChanged += mainWindow_PrePageChanged;
        MainWindow.PostPageChanged += mainWindow_PostPageChanged;
        MainWindow.PopupChanged += _mainWindow_PopupChanged;

        Mode = mode;

        foreach (var kvp in AppModeHandlers)
        {
            kvp.Value.AtomCommander = atomCommanderService;
            kvp.Value.SetTarget(MainWindow, MainWindow);
        }
        // On the first call _prevAppMode is still None, so OnModeChanged stops no handler and only
        // starts the one for mode.
        OnModeChanged(_prevAppMode, mode);
    }

    /// <summary>
    /// Null stands for the Standard input type, as the InputType getter shows.
    /// </summary>
    private InputMethod _inputMethod;
    public override InputMethod CurrentInputMethod
    {
        get { return _inputMethod; }
    }
    public override InputMethodType InputType
    {
        get
        {
            return (_inputMethod == null) ? InputMethodType.Standard : _inputMethod.Type;
        }
        // Runs the full replacement even when the same type is assigned again: the old method is
        // reset, a new one is built and announced, routing is set, and only then is the old one
        // disposed.
        set
        {
            var prevMethod = _inputMethod;

            if (_inputMethod != null)
            {
                _inputMethod.Reset();
            }
            // The factory may return null, which the else branch below handles.
            _inputMethod = InputMethod.Factory(value, null, MainWindow);
            
            InputMethodChanged?.Invoke(_inputMethod);

            if (_inputMethod != null)
            {
                // The method forwards to the current mode handler, and the system button filter
                // forwards to the method.
                _inputMethod.SetTarget(CurrentModeHandler, MainWindow);
                _inputHandler.SetTarget(_inputMethod, MainWindow);
                _inputMethod.Reset();
            }
            else
            {
                _inputHandler.SetTarget(CurrentModeHandler, MainWindow);
            }

            // A null previous method counts as Standard, so going from no method to Standard does
            // not notify MainWindow.
            var prevType = InputMethodType.Standard;
            if (prevMethod != null)
            {
                prevType = prevMethod.Type;
                prevMethod.Dispose();
            }

            if (prevType != value)
            {
                MainWindow.OnInputMethodChanged(prevType, value);
            }
        }
    }

    private ApplicationMode _prevAppMode = ApplicationMode.None;
    /// <summary>
    /// Ignores a switch to the current mode or to None; the active handler can veto by returning
    /// false from OnModeSwitch.
    /// </summary>
    public void ChangeApplicationMode(ApplicationMode newMode)
    {
        //Can't change to same mode or to None app mode
        if (newMode == Mode || newMode == ApplicationMode.None)
            return; 

        //App mode is not None
        if ((Mode != ApplicationMode.None))
        {
            if (!CurrentModeHandler.OnModeSwitch(newMode))
                return;
        }

        // Resets scrolling, closes all pages and clears the tracked pages, which raises
        // UndoRedoStackRemoved for each tracked page and disposes it before the new mode starts.
        MainWindow.Scroll = Point.Empty;

        MainWindow.PageCloseAll();
        _openPageManager.Clear(true);

        _prevAppMode = Mode;
        Mode = newMode;
        OnModeChanged(_prevAppMode, Mode);
    }

    /// <summary>
    /// Null when there is no current page; a page that is open but untracked, such as any page
    /// opened in Use mode, makes GetPageUndoStack throw KeyNotFoundException.
    /// </summary>
    public UndoRedoStack UndoStack => CurrentPage == null ? null : _openPageManager.GetPageUndoStack(CurrentPage.PageId);

    /// <summary>
    /// Records a named frame holding the top page onto the current page's undo stack; it does
    /// nothing when no page is on top.
    /// </summary>
    public void SetUndoPoint(string name)
    {
        if (MainWindow.TopPage == null)
            return;
        UndoFrame frame = new UndoFrame(name);
        frame.Add(MainWindow.TopPage);
        UndoStack.Add(frame);
    }

    private Page CurrentPage => MainWindow.CurrentPage;

    public Dictionary<ApplicationMode, AppModeHandler> AppModeHandlers
    {
        get;
        private set;
    }
    /// <summary>
    /// Throws KeyNotFoundException while Mode is None or has no registered handler.
    /// </summary>
    public AppModeHandler CurrentModeHandler => AppModeHandlers[Mode];

    /// <summary>
    /// The constructor always stores a UseMode under ApplicationMode.Use, which keeps this cast
    /// valid.
    /// </summary>
    public override void CancelLastDragDrop()
    {
        ((UseMode)AppModeHandlers[ApplicationMode.Use]).CancelLastDragDrop();
    }

    public override void ResetInputMethod()
    {
        _inputMethod?.Reset();
    }

    public override void ResetInputMethod(ScreenModelFlags flags)
    {
        if (_inputMethod != null)
        {
            _inputMethod.Reset(flags);
        }
    }

    public override void SuspendInputMethod()
    {
        _inputMethod?.Suspend();
    }

    public override void ResumeInputMethod(bool rebuild)
    {
        _inputMethod?.Resume(rebuild);
    }

    public override bool IsInputMethodSuspended()
    {
        return _inputMethod?.IsSuspended ?? false;
    }

    public override void UpdateScreen()
    {
        Update();
    }

    /// <summary>
    /// Idle is blocked only in Use mode while the project context runs and reports IsAllBlocked.
    /// </summary>
    public override bool IsIdleBlocked
    {
        get
        {
            if (Mode == ApplicationMode.Use)
            {
                var context = MainWindow?.ProjectContext;
                if (context != null && context.IsRunning)
                {
                    return context.IsAllBlocked;
                }               
            }
            return false;
        }
    }
    /// <summary>
    /// Updates the input method first; in Use mode with a running context it runs the context and
    /// returns true, otherwise it updates the window and returns false.
    /// </summary>
    public override bool OnIdle()
    {
        _inputMethod?.Update();
        
        if (MainWindow == null)
            return false;

        var ctxList = MainWindow.ProjectContext;
        if (Mode == ApplicationMode.Use && ctxList.IsRunning)
        {
            // Calls ctxList.Update repeatedly until a call returns something other than
            // Progressed, so all available work finishes within this idle pass.
            do
            {

            } while (ctxList.Update() == AseUpdateResult.Progressed);
            return true;
        }

        // Environment.TickCount gives milliseconds since system start as the window's time base.
        MainWindow?.Update(System.Environment.TickCount);
        return false;
    }

    public override void OnFocus(bool focused)
    {
        base.OnFocus(focused);

        // Losing focus suspends input and tells the mode handler; regaining focus resumes with
        // rebuild set to true.
        if (focused == false)
        {
            SuspendInputMethod();
            CurrentModeHandler.OnLostFocus();
        }
        else
        {
            ResumeInputMethod(true);
        }
    }

    void mainWindow_PrePageChanged(Page curPage)
    {
        CurrentModeHandler?.OnPrePageChanged(curPage, false);
    }

    void mainWindow_PostPageChanged(Page newPage)
    {
        // The new page is tracked (in Design mode only) and pages whose record is no longer an
        // MpsPage are dropped before the handler sees the change.
        _openPageManager.TrackPage(Mode, newPage);
        _openPageManager.CleanupDeletedPages();

        CurrentModeHandler?.OnPostPageChanged(newPage, false);
        ResetInputMethod();
    }

    void _mainWindow_PopupChanged(Page popup, bool opened)
    {
        CurrentModeHandler?.OnPopupChanged(popup, opened);
        ResetInputMethod();
    }

    private void HandleUndoStackCreated(UndoRedoStack stack)
    {
        stack.PreNavigate += UndoStack_PreNavigate;
        stack.PostNavigate += UndoStack_PostNavigate;
        stack.StackChanged += UndoStack_StackChanged;
    }

    private void HandleUndoStackRemoved(UndoRedoStack stack)
    {
        stack.PreNavigate -= UndoStack_PreNavigate;
        stack.PostNavigate -= UndoStack_PostNavigate;
        stack.StackChanged -= UndoStack_StackChanged;
    }

    private void UndoStack_PreNavigate()
    {
        // Passes true to mark the change as undo/redo navigation; the window event handlers pass
        // false.
        CurrentModeHandler.OnPrePageChanged(MainWindow.CurrentPage, true);
    }

    private void UndoStack_PostNavigate()
    {
        CurrentModeHandler.OnPostPageChanged(MainWindow.CurrentPage, true);
    }

    private void UndoStack_StackChanged()
    {
        _appMngr.AppUI.OnUndoChanged(this);
    }

    public override void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
    {
        base.OnChildTransformChanged(child, type);

        ChildTransformChanged?.Invoke(this, System.EventArgs.Empty);
    }

    public override PageLayout GetPageLayout(DesignManager designManager)
    {
        Page curPage = CurrentPage;
        if (curPage == null)
        {
            return null;
        }
        // Grid spacing is converted by the page scale: GridSize 10 with Scale.X 1.5 gives
        // GridSpacingX 15.
        return new PageLayout(curPage.BoundingBox, curPage.ScreenRect)
        {
            GridVisible = designManager.GridVisible,
            GridSpacingX = (designManager.GridSize * (curPage?.Scale.X)) ?? default(float),
            GridSpacingY = (designManager.GridSize * (curPage?.Scale.Y)) ?? default(float),
            RulersVisible = designManager.RulersVisible,
            RulerUnitType = designManager.RulerUnitType,
        };
    }

    /// <summary>
    /// Steps run in this order: stop the old handler, update and redraw the window, set the input
    /// type, start the new handler, reset input, then notify the app UI.
    /// </summary>
    private void OnModeChanged(ApplicationMode prevMode, ApplicationMode newMode)
    {
        if (prevMode != ApplicationMode.None)
        {
            AppModeHandlers[prevMode].OnStop(newMode);
        }

        if (MainWindow != null)
        {
            MainWindow.OnModeChanged(prevMode, newMode);
            MainWindow.Invalidate();
        }

        if (newMode == ApplicationMode.Design)
        {
            // Design always uses Standard input; other modes take the type from the settings cache
            // and reassign it only when it differs, which avoids rebuilding an unchanged method.
            InputType = InputMethodType.Standard;
        }
        else
        {
            var inputType = _appMngr.SettingsCache.InputMethodType;
            if (InputType != inputType)
            {
                InputType = inputType;
            }
        }

        CurrentModeHandler.OnStart(prevMode);
        if (_inputMethod != null)
        {
            _inputMethod.Reset();
        }
        _appMngr.AppUI.OnModeChanged(this, prevMode, newMode);
    }

    public void OnDragDrop(bool isPending)
    {
        _appMngr.AppUI.DragDrop(isPending);
    }

    /// <summary>
    /// Detaches this host's subscriptions before the base disposes MainWindow.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _openPageManager.UndoRedoStackCreated -= HandleUndoStackCreated;
        _openPageManager.UndoRedoStackRemoved -= HandleUndoStackRemoved;

        if (MainWindow != null)
        {
            MainWindow.PrePageChanged -= mainWindow_PrePageChanged;
            MainWindow.PostPageChanged -= mainWindow_PostPageChanged;
            MainWindow.PopupChanged -= _mainWindow_PopupChanged;
        }
        base.Dispose(disposing);
    }
}
