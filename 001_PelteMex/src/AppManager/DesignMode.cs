using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AtlasCore.Base.RubiconRefactorInterfaces;
using Common.Base.DataTypes;
using Common.NetStandard.RubiconInterface;
using Common.Refactor.WinControls;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Drawing.CoordinateConversion;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.AppManager;

public class DesignMode: AppModeHandler
{
    public event EventHandler<DesignToolChangedEventArgs>? DesignToolChanged;

    public event EventHandler<(string, string)>? EditSymbolSelected;

    public class DesignToolChangedEventArgs : EventArgs
    {
        public DesignToolType CurrentTool { get; }
        public DesignToolType PreviousTool { get; }

        public DesignToolChangedEventArgs(DesignToolType currentTool, DesignToolType previousTool)
        {
            CurrentTool         = currentTool;
            PreviousTool        = previousTool;
        }
    }

    public const float SCALE_INC = 0.25f;
    public const float MIN_ZOOM = 0.25f;
    public const float MAX_ZOOM = 6.0f;

    private const float _minFontSize = 4.0f;
    private const float _maxFontSize = 96.0f;

    private readonly DesignManager _designMngr;
    private readonly ISettingsCache _settingsCache;
    private readonly OpenPageManager _openPageManager;
    private readonly IAppManagerUI _appUi;
    protected DesignSelectionList _selectionList;
    protected UiOp? _currentUiOp;
    protected DesignToolType _currentTool;
    private readonly Dictionary<int, DesignModePageState> _designPageState = [];
    public ITranslationService TranslationService { get; }
    public IPopupMenuService PopupMenuService { get; }
    public Action<string[]>? SelectionListChanged { get; set; }
    public Action? EditActionsSelected { get; set; }
    public Action<DesignToolType>? AtomAdded { get; set; }
    public Action<float>? CurrentZoomChanged { get; set; }

    public DesignMode(MainWindowHost owner
        , IAppManagerUI appUi
        , DesignManager designManager
        , ISettingsCache settingsCache
        , OpenPageManager openPageManager
        , ITranslationService translationService
        , IPopupMenuService popupMenuService
        ) : base(owner, ApplicationMode.Design)
    {
        TranslationService          = translationService;
        PopupMenuService            = popupMenuService;
        _appUi                      = appUi;
        _designMngr                 = designManager;
        _settingsCache              = settingsCache;
        _openPageManager            = openPageManager;
        _selectionList              = new DesignSelectionList();
        _currentTool                = _designMngr.DefaultTool;
        // An op exists from construction on, so input that arrives before OnStart is still routed
        // to a tool.
        _currentUiOp                = CreateToolOp(_designMngr.DefaultTool);

        // The zoom is reported only while this handler is the active mode, so other modes
        // receiving transform changes do not update the design page state.
        owner.ChildTransformChanged += (_, _) =>
        {
            if (ReferenceEquals(_owner.CurrentModeHandler, this))
            {
                OnPageCurrentZoomChanged();
            }
        };
    }

    public DesignManager DesignMngr => _designMngr;

    // the design tool is defined in DesignManager, along with it's save state so there is no unnecessary storage duplication
    public DesignTool CurrentDesignTool => _designMngr.ToolList[CurrentTool];

    // The selection list
    // @nb:  this isn't validated; it assumes it's getting sane data from the caller
    public DesignSelectionList SelectionList => _selectionList;

    // Gets the current op
    public UiOp? CurrentUIOp => _currentUiOp;

    // The currently selected tool
    public DesignToolType CurrentTool
    {
        get => _currentTool;
        set
        {
            // Setting the tool that is already current does nothing, so the running op is not
            // cancelled.
            if (value != _currentTool)
            {
                var prevTool = _currentTool;
                _currentTool = value;

                // The default tool follows the chosen tool only when the settings say to return to
                // it and the new tool is a default-capable tool.
                if (_designMngr.RevertToSelectorTool && CurrentDesignTool.IsDefaultTool)
                {
                    _designMngr.DefaultTool = _currentTool;
                }

                // The old op is cancelled before the new one is created, so only one op ever
                // reacts to input. The change event fires after both, with the new op already in
                // place.
                _currentUiOp?.Cancel(OpCancelReason.ToolChange);
                _currentUiOp = CreateToolOp(_currentTool);
                DesignToolChanged?.Invoke(this, new DesignToolChangedEventArgs(_currentTool, prevTool));
            }
        }
    }

    // called when the mode is switched TO Design mode
    public override void OnStart(ApplicationMode prevMode)
    {
        _owner.MainWindow.Focus     = null;
        foreach (var page in _owner.MainWindow.GetOpenPages())
        {
            // Pages are reverted on entering design mode, so run-time changes are not edited or
            // saved.
            page.Revert();
        }
        CurrentTool                 = _designMngr.DefaultTool;
    }

    // called when the mode is switched FROM Design mode
    public override void OnStop(ApplicationMode newMode)
    {
        // The op is cancelled before the selection is cleared, so it never runs against an empty
        // list.
        CancelCurOp(OpCancelReason.ModeChanged);
        SelectionsRemoveAll(true, false);
        CursorSet(AtomCursors.Default);
    }

    // called when the page being displayed is about to change.
    public override void OnPrePageChanged(Page curPage, bool isUndoRedo)
    {
        // Leaving a page saves an open edit, except during undo or redo, where the edit is
        // discarded because the page state is being replaced.
        CompleteOpenEditInPlace(!isUndoRedo);
        CancelCurOp(OpCancelReason.PageChanged);
        SelectionsRemoveAll(false);
    }

    // called when the page being displayed has changed
    public override void OnPostPageChanged(Page? newPage, bool isUndoRedo)
    {
        // Selection frames are rebuilt from the Selected flags that the new page carries.
        SelectionsRebuild(_owner.MainWindow, true, true);
        if (!isUndoRedo)
        {
            if (newPage != null)
            {
                // The scan order op is bound to the page that was current when it was created, so
                // it is recreated for the new page.
                if (_currentTool == DesignToolType.ScanOrder)
                    _currentUiOp = CreateToolOp(_currentTool);
            }

            // When a page is first shown with an empty undo stack, a base undo point is recorded,
            // so the first edit can be undone back to the loaded state.
            if (_owner.MainWindow.CurrentPage != null && _owner.UndoStack.Size == 0)
            {
                SetUndoPoint(_currentUiOp.Name, null);
            }

            if (newPage != null) // could be null when closing project
            {
                if (_designPageState.TryGetValue(newPage.PageId, out var pageState) == false)
                {
                    pageState = new();
                    _designPageState.Add(newPage.PageId, pageState);
                }

                // Each page keeps its own zoom. A page without a stored zoom, or one that was last
                // fitted, is fitted to the screen.
                if (pageState.Zoom != null)
                {
                    Zoom(pageState.Zoom.Value);
                }
                else
                {
                    OnMenuFitScreen();
                }
            }
        }
    }

    // called when a child atom's transform is changed
    public override void OnChildTransformChanged(Atom.Atom child, AtomTransformType type)
    {
        // Only a transform change of the current page moves every selection frame, for example
        // after a zoom or pan.
        if (child == _owner.MainWindow.CurrentPage)
        {
            _selectionList.Update( _owner.MainWindow);
        }
        _currentUiOp?.OnChildTransformChanged(child, type);
    }

    // called when the popup page has changed
    public override void OnPopupChanged(Page popup, bool opened)
    {
        CancelCurOp(OpCancelReason.PageChanged);
        SelectionsRemoveAll(false);
    }

    // called when a property has been changed by the property window
    public void OnPropertyChange(IEnumerable<Atom.Atom> changedObjects, PropertyUndoType undoType)
    {
        if (changedObjects == null)
            return;

        // Styles are refreshed and a notification is sent so the property window and frames
        // reflect the change.
        SelectionsUpdate(true);

        foreach (var atom in changedObjects)
        {
            MakeDirty(atom);
        }

        // Complete updates the existing undo frame, while Start pushes a new one, so one property
        // edit spans a single undo step.
        if (undoType == PropertyUndoType.Complete)
        {
            UpdateUndoPoint();
        }
        else if (undoType == PropertyUndoType.Start)
        {
            SetUndoPoint("Property Change", null);
        }
}

    // called when told to switch modes; return false if that is not possible right now
    public override bool OnModeSwitch(ApplicationMode newMode)
    {
        if (_owner.MainWindow.CurrentPage == null)
            return true;

        CompleteOpenEditInPlace(false);
        return true;
        }

    // completes the current editInPlace (if there IS one) and captures the result as part of the current UndoFrame (via UpdateUndoPoint)
    public void CompleteOpenEditInPlace(bool doSave)
    {
        if (_currentUiOp is UiEditInPlaceOp op && op.Editor != null)
        {
            // An open message window that cannot end the edit yet is left open. The page is not
            // marked dirty and no result is handled.
            if (op.Editor is MessageWindow editor1 && editor1.CanEndEditInPlace == false) // Need Focus or might change value upon saving value.
                return;

            // mark page dirty so subsequent OnMenuSave() will actually serialize page (after changes)
            var page = op.Atom.PageOf();
            if (page != null) page.IsDirty = true;

            // Handling the result routes through HandleOpResult, which records the undo point and
            // restores the default tool.
            if (doSave)
            {
                op.EndEdit();
                HandleOpResult(OpResult.Save, null);
            }
            else
            {
                op.Cancel(OpCancelReason.EscapePressed);
                HandleOpResult(OpResult.Cancel, null);
            }

            // DO NOT put UpdateUndoPoint() here - it is up to the caller (HandleOpResult) to do the update...
        }
    }

    // cancels the currently executing op, if there is one
    public void CancelCurrentOp(OpCancelReason reason)
    {
        if (_currentUiOp != null)
        {
            _currentUiOp.Cancel(reason);
            HandleOpResult(OpResult.Cancel, null);
        }
    }

    // handle a mouse down event
    public override void OnMouseDown(MouseEventArgs e)
    {
        if (_currentUiOp == null)
            return;

        Focus();
        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnMouseDown(ScreenToPage(e), ref newOp);
            return (result, newOp);
        });
    }

    // handle a mouse move even
    public override void OnMouseMove(MouseEventArgs e)
    {
        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnMouseMove(ScreenToPage(e), ref newOp);
            return (result, newOp);
        });
    }

    // handle a mouse up event
    public override void OnMouseUp(MouseEventArgs e)
    {
        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnMouseUp(ScreenToPage(e), ref newOp);
            return (result, newOp);
        });
    }

    // handle a mouse double-click
    public override void OnMouseDoubleClick(MouseEventArgs e)
    {
        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnMouseDoubleClick(ScreenToPage(e), ref newOp);
            return (result, newOp);
        });
    }

    #region DesignMode KeyDown

    private Atom.Atom? GetBypassAtom(KeyEventArgs? e)
    {
        // Bypass applies only to a single selected message window in a non-access edit mode that
        // can take focus right now. In all other cases keys go to the current op.
        if (_selectionList.Count != 1 || !IsBypassKey(e))
        {
            return null;
        }

        var atom = _selectionList[0].Atom;
        if (atom is MessageWindow mw)
        {
            if ((mw.EditMode == MessageWindowEditMode.DesignMode || mw.EditMode == MessageWindowEditMode.PlayAndDesignMode) &&
                mw.AcceptsFocusNow())
            {
                return atom;
            }
        }

        return null;
    }

    private bool IsBypassKey(KeyEventArgs? e)
    {
        // A null event means key press or system button input. These always reach the bypass atom,
        // as long as it qualifies in GetBypassAtom.
        if (e == null)
        {
            return true;
        }
        // when editing the DesignMode message windows in non-access mode, we want most keyboard events to go
        // through, and it's happening in OnKeyPress...  Let escape (cancel edit) return and leave the edit-
        // in-place mode.  Let the enter key finish the edit as normal (all others come through OnKeyPress).
        if (e.KeyCode == Keys.Escape && (KeyState.ModifierKeys&Keys.Control) != Keys.Control)
        {
            return false;
        }
        if (e.KeyCode == Keys.Enter && (KeyState.ModifierKeys&Keys.Shift) != Keys.Shift)
        {
            return false;
        }
        return true;
    }

    private void EditInPlaceUndoUpdate()
    {
        if (_currentUiOp == null)
            return;
        var op = _currentUiOp as UiEditInPlaceOp;
        if (op == null)
            return;
        op.DidEdit = true;
    }

    // handle a keydown
    public override async void OnKeyDown(KeyEventArgs? e)
    {
        var bypassAtom = GetBypassAtom(e);
        if (bypassAtom != null)
        {
            bypassAtom.OnKeyDown(e);
            return;
        }

        if (_currentUiOp == null)
            return;

        // This is awaited before the op sees the key. If it creates an edit-in-place op, that op
        // becomes current, and the same key is then passed to it below. Because this method is
        // async void, exceptions from the await are not returned to the caller.
        await MaybeStartEditingLabel(e);
        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnKeyDown(e, ref newOp);
            return (result, newOp);
        });
    }

    // handle a key press
    public override void OnKeyPress(KeyPressEventArgs? e)
    {
        var bypassAtom = GetBypassAtom(null);
        if (bypassAtom != null)
        {
            // Marking the edit as changed before forwarding the key lets the Save path record an
            // undo point for typing that went straight to the window.
            EditInPlaceUndoUpdate();        // @if something might have changed...
            bypassAtom.OnKeyPress(e);
            return;
        }

        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnKeyPress(e, ref newOp);
            return (result, newOp);
        });
    }

    // handle a key up
    public override void OnKeyUp(KeyEventArgs? e)
    {
        var bypassAtom = GetBypassAtom(e);
        if (bypassAtom != null)
        {
            bypassAtom.OnKeyUp(e);
            return;
        }

        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnKeyUp(e, ref newOp);
            return (result, newOp);
        });
    }

    #endregion

    public bool Undo()
    {
        var result = _owner.UndoStack?.Back() ?? false;
        var page = _owner.MainWindow.CurrentPage;
        // The page is marked dirty only when the stack actually moved.
        if (page is not null && result)
        {
            page.IsDirty = true;
        }
        return result;
    }

    public bool Redo()
    {
        var result = _owner.UndoStack?.Forward() ?? false;
        var page = _owner.MainWindow.CurrentPage;
        if (page is not null && result)
        {
            page.IsDirty = true;
        }
        return result;
    }

    // handle a system button down
    public override void OnSysButtonDown(SysButton eBtn)
    {
        var bypassAtom = GetBypassAtom(null);
        if (bypassAtom != null)
        {
            bypassAtom.OnSysButtonDown(eBtn);
            return;
        }

        switch (eBtn)
        {
            case SysButton.Undo:
                Undo();
                break;
            case SysButton.Redo:
                Redo();
                break;
            case SysButton.Save:
                SaveOpenPages();
                break;
            case SysButton.SelectNext:
                SelectNext();
                break;
            case SysButton.SelectPrevious:
                SelectPrevious();
                break;
            case SysButton.SelectAll:
                SelectAll();
                break;
            case SysButton.DeselectAll:
                DeselectAll();
                break;
            case SysButton.HorizontalCenter:
                OnHCenterAlign();
                break;
            case SysButton.VerticalCenter:
                OnVCenterAlign();
                break;
            case SysButton.AlignLeft:
                OnLeftAlign();
                break;
            case SysButton.AlignRight:
                OnRightAlign();
                break;
            case SysButton.AlignTop:
                OnTopAlign();
                break;
            case SysButton.AlignBottom:
                OnBottomAlign();
                break;
            case SysButton.AlignCenter:
                OnCenterAlign();
                break;
            case SysButton.AlignToGrid:
                OnGridAlign();
                break;
            default:
                if (_currentUiOp != null)
                {
                    InvokeAndHandleOpResult(() =>
                    {
                        var newOp = (IOp?) null;
                        var result = _currentUiOp.OnSysButtonDown(eBtn, ref newOp);
                        return (result, newOp);
                    });
                }

                break;
        }
    }

    // handle a system button up
    public override void OnSysButtonUp(SysButton eBtn)
    {
        var bypassAtom = GetBypassAtom(null);
        if (bypassAtom != null)
        {
            bypassAtom.OnSysButtonUp(eBtn);
            return;
        }
    }

    // saves all dirty pages to disk
    public void SaveOpenPages()
    {
        // An open edit is saved first, so its text is part of what is written to disk.
        CompleteOpenEditInPlace(true);

        var dirtyPages = _openPageManager.GetOpenPages().Where(p => p.IsDirty).ToList();
        foreach (var page in dirtyPages)
        {
            page.Save();
            _appUi.PageUpdated(page);
        }
        // The edit status is reported as clean after every dirty open page has been saved.
        this._appUi.OnEditStatusChanged(Owner.MainWindow, false);
    }

    // get the size of the current page
    public Size? GetCurrentPageSize()
    {
        return _owner.MainWindow.CurrentPage?.Size;
    }

    // resize the current page
    public void ResizeCurrentPage(Size newSize)
    {
        var page = _owner.MainWindow.CurrentPage;
        page.Resize(newSize.Width, newSize.Height);
        page.IsDirty = true;
    }

    // return true if there are any open pages that are unsaved
    public bool HasUnsavedChanges()
    {
        var dirtyPages = _openPageManager.GetOpenPages().Any(p => p.IsDirty);
        return dirtyPages;
    }

    // align the selected atom
    public void AlignAtom(AlignmentType alignmenType)
    {
        SpawnNewOp(new AlignmentOp(this, alignmenType));
    }

    // selects the next atom (based on position)
    private Atom.Atom? GetNextSelectedItem()
    {
        var atoms = GetSortedAtoms();
        if (atoms == null || atoms.Count == 0)
            return null;
        if (_selectionList.Count == 0)
            return atoms[0];

        var selected = _selectionList[0].Atom;
        if (selected == null)
            return atoms[0];

        // The loop stops one before the end, so when the last atom is selected the result wraps to
        // atoms[0]. An atom not found in the list also gives atoms[0].
        for (var i = 0; i < atoms.Count - 1; i++)
        {
            if (atoms[i] == selected)
                return atoms[i + 1];
        }
        return atoms[0];
    }

    public void SelectNextBlankButton(Atom.Atom? atom)
    {
        var atoms = GetSortedAtoms();
        if (atoms == null || atoms.Count == 0)
            return;

        int startIdx;
        if (atom == null)
        {
            startIdx = 0;
        }
        else
        {
            startIdx = -1;
            for (var i = 0; i < atoms.Count; i++)
            {
                if (atoms[i] == atom)
                {
                    startIdx = i + 1;
                    break;
                }
            }
            // An atom that is not in the sorted list starts the search from the top.
            if (startIdx < 0)
                startIdx = 0;
        }

        // Search forward from startIdx
        for (var i = startIdx; i < atoms.Count; i++)
        {
            if (atoms[i].IsBlankButton())
            {
                SelectionAdd(atoms[i], bAppend: false, true);
                return;
            }
        }

        // Wrap around: search from beginning up to startIdx
        for (var i = 0; i < startIdx - 1; i++)
        {
            if (atoms[i].IsBlankButton())
            {
                SelectionAdd(atoms[i], bAppend: false, true);
                return;
            }
        }
    }

    // selects the previous atom (based on position)
    private Atom.Atom? GetPrevSelectedItem()
    {
        var atoms = GetSortedAtoms();
        if (atoms == null || atoms.Count == 0)
            return null;
        var end = atoms.Count - 1;

        if (_selectionList.Count == 0)
            return atoms[end];

        var selected = _selectionList[0].Atom;
        if (selected == null)
            return atoms[end];

        // The loop starts at 1, so when the first atom is selected the result wraps to the last
        // atom.
        for (var i = 1; i < atoms.Count; i++)
        {
            if (atoms[i] == selected)
                return atoms[i - 1];
        }
        return atoms[end];
    }

    // returns a sorted list of atoms on the page; top to bottom, right to left
    private List<Atom.Atom>? GetSortedAtoms()
    {
        if (_owner.MainWindow.TopPage == null)
            return null;

        var atoms = new List<Atom.Atom>();
        _owner.MainWindow.TopPage.RecurAddingDesignModeAtoms(ref atoms);

        // Atoms are sorted by Top, and then by Left when the tops are equal, both ascending.
        // Subtracting the two values is safe for on-screen int coordinates.
        atoms.Sort((a, b) =>
        {
            var aRect           = a.ScreenRect;
            var bRect           = b.ScreenRect;

            var verticalDelta   = aRect.Top - bRect.Top;
            if (verticalDelta != 0)
                return verticalDelta;

            return aRect.Left - bRect.Left;
        });
        return atoms;
    }

    // used to detect if the atom type is one that does editInPlace
    private bool TextEditInPlaceType(Atom.Atom atom)
    {
        if (atom is Label || atom is MessageWindow)
        {
            return true;
        }

        if (atom is Button button)
        {
            // editInPlace for buttons redefined
            if (atom.GetType() == typeof(FreeformButton))
            {
                return true;
            }

            // displays edit-in-place
            if (button.GetType() == typeof(Button) && (button.ButtonType == ButtonType.Standard || button.ButtonType == ButtonType.Symbolate))
            {
                return true;
            }
            return false;
        }

        return false;
    }

    // if the character is alpha-numeric and the control key is not pressed and it's editable, start editing the label
    private async Task MaybeStartEditingLabel(KeyEventArgs? e)
    {
        // allow the delete and arrow keys to perform their normal operation
        if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Right || e.KeyCode == Keys.Left || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
        {
            return;
        }

        // Unless exactly one text-editable atom is selected and no edit is already open, only
        // Return (symbol lookup) continues.
        if (_currentUiOp is UiEditInPlaceOp { Editor: not null} || _selectionList.Count != 1 || !TextEditInPlaceType(_selectionList[0].Atom))
        {
            if (!IsOpenSymbolKey(e))
                return;
        }

        if (IsStartEditInPlaceKey(e))
        {
            // Point (-1, -1) is passed to the edit op in place of a mouse position, because
            // editing here starts from the keyboard.
            var editOp = MakeEditInPlaceOp(_selectionList[0].Atom, new Point(-1, -1), false);
            if (editOp != null)
            {
                var opEip = editOp as UiEditInPlaceOp;
                var editAtom = opEip.Atom;
                if (editAtom != null)
                {
                    var textFormat = editAtom.GetTextFormattingStyle();
                    var msgWindow = opEip.Editor as MessageWindow;
                    if (msgWindow != null)
                    {
                        // The editor is emptied and then given the atom's formatting, so the first
                        // character typed replaces the text while keeping its style.
                        msgWindow.Clear();  // character entry will serve as a replace atom instead of typing over the atom
                        msgWindow.SetAllTextFormat(textFormat);
                    }
                }
                HandleOpResult(OpResult.NewOp, editOp);
                return;
            }
        }

        if (IsFormattingKey(e))
        {
            ApplyFormatting(_selectionList[0].Atom, e);
            SelectionChangeNotify();    // update the atom editor with any changed value
        }
        else if (IsOpenSymbolKey(e))
        {
            // Try to open the symbol manager (@nb - no other object selected and current object has smart symbol)
            if (_selectionList.Count == 1)
            {
                await TryOpenSymbol();
                // After a symbol has been looked up, the cursor moves to the next blank button,
                // which makes filling buttons one after another quicker.
                SelectNextBlankButton(_selectionList[0].Atom);
            }
        }
        else if (e.KeyCode == Keys.Tab)
        {
            SelectNextBlankButton(_selectionList[0].Atom);
        }
    }

    // create an edit-in-place op
    public IOp? MakeEditInPlaceOp(Atom.Atom atom, Point point, bool dynamic)
    {
        var editOp = new UiEditInPlaceOp(this, atom, point, dynamic);
        if (editOp.AbortImmediately)
            editOp = null;

        return editOp;
    }

    // delete all selected atoms
    public void DeleteSelected()
    {
        OnDelete();
    }

    // selects all atoms on the page
    private void SelectAll()
    {
        var pg = _owner.MainWindow.TopPage;
        if (pg != null)
        {
            SelectionAdd(pg, false, false);
            OnSelectContents();
        }
    }

    // deselects all
    private void DeselectAll()
    {
        var pg = _owner.MainWindow.TopPage;
        if (pg != null)
        {
            SelectionAdd(pg, false, true);
        }
    }

    // selects the next object on the page
    private void SelectNext()
    {
        var nextAtom = GetNextSelectedItem();
        if (nextAtom != null)
        {
            CompleteOpenEditInPlace(true);
            SelectionAdd(nextAtom, false, true);
        }
    }

    // selects the previous object on the page
    private void SelectPrevious()
    {
        var nextAtom = GetPrevSelectedItem();
        if (nextAtom != null)
        {
            CompleteOpenEditInPlace(true);
            SelectionAdd(nextAtom, false, true);
        }
    }

    private static bool IsOpenSymbolKey(KeyEventArgs? e)
    {
        return e.KeyCode == Keys.Return;
    }

    // determines if the supplied keycode corresponds to a character formatting command
    private static bool IsFormattingKey(KeyEventArgs? e)
    {
        return e.KeyCode switch
               {
                   Keys.B => true,
                   Keys.I => true,
                   Keys.U => true,
                   Keys.OemOpenBrackets => e.Control, // ctrl-[
                   Keys.OemCloseBrackets => true, // ]
                   _ => false
               };
    }

    // determines if the supplied keycode corresponds to an alpha-numeric character
    private static bool IsStartEditInPlaceKey(KeyEventArgs? e)
    {
        // The key code is cast to char. Letter keys map to 'A'..'Z' and digit keys to '0'..'9',
        // which is what the letter-or-digit test relies on.
        if (!(char.IsLetterOrDigit((char) e.KeyCode) || char.IsPunctuation((char) e.KeyCode)))
            return false;
        // Plus and minus are kept out of label editing.
        if (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.OemMinus)
            return false;
        // if control pressed, don't start editing
        if (e.Control)
            return false;

        return true;
    }

    // attempts to open the symbol editor for the selected button
    private async Task TryOpenSymbol()
    {
        if (_selectionList.Count != 1)
            return;

        var atom = _selectionList[0].Atom;
        if (atom is Button button && button.DoAutoSymbol()) // @nb: don't try to create symbol unless button is new and has supported text property
        {
            CompleteOpenEditInPlace(true);  // this way if somehow edit in place is still open and did not get changed until this point, we save the value
            // The query is awaited, and the selection may change meanwhile. The symbol is still
            // applied to the button captured before the await.
            var symResult = await _appUi.QuerySymbol(button.Text, _owner.MainWindow.MediaManager);
            if (symResult.Result != QueryResult.Canceled)
            {
                button.SymbolRef = symResult.SymbolRef;
                SelectionChangeNotify();
                MakeDirty(button);
            }
        }
    }

    // applies character formatting
    private void ApplyFormatting(Atom.Atom atom, KeyEventArgs? e)
    {
        FontDescr? font = null;
        if (atom is Button)
        {
            font = ((Button)atom).Font;
        }
        else if (atom is Label)
        {
            font = ((Label)atom).Font;
        }
        else
        {
            return;
        }

        switch (e?.KeyCode)
        {
            case Keys.B:
                font = ToggleFontStyle(font, AtomFontStyle.Bold);
                break;
            case Keys.I:
                font = ToggleFontStyle(font, AtomFontStyle.Italic);
                break;
            case Keys.U:
                font = ToggleFontStyle(font, AtomFontStyle.Underline);
                break;
            case Keys.OemOpenBrackets: //ctrl+[ => decrease size
                // Ctrl is checked again here against the live modifier state, so ApplyFormatting
                // called directly without Ctrl leaves '[' unchanged.
                if ((KeyState.ModifierKeys & Keys.Control) == Keys.Control)
                    font = ChangeFontSize(font, -1);
                break;
            case Keys.OemCloseBrackets: //] => increase size
                font = ChangeFontSize(font, 1);
                break;
            default:
                return;
        }

        // FontDescr is rebuilt rather than modified, so it has to be assigned back to the atom for
        // the change to take effect.
        if (atom is Button)
        {
            ((Button)atom).Font = font;
        }
        else if (atom is Label)
        {
            ((Label)atom).Font = font;
        }

        MakeDirty(atom);
    }

    // toggles the specified font style within the provided font
    private FontDescr ToggleFontStyle(FontDescr font, AtomFontStyle fontStyle)
    {
        // The style is a flags value. The chosen flag is cleared if set and set if clear, and the
        // other styles are kept.
        var temp = font.Style;
        if ((temp & fontStyle) != 0)
        {
            temp &= ~fontStyle;
        }
        else
        {
            temp |= fontStyle;
        }

        return new FontDescr(font.Name, font.PtSize, temp);
    }

    // changes the font size
    private static FontDescr ChangeFontSize(FontDescr font, float amount)
    {
        // The new size has to stay within 4 to 96 pt. A step outside that range returns the font
        // unchanged, for example 96 + 1 gives 97, so the size stays at 96.
        var size = font.PtSize + amount;
        if (size < _minFontSize || size > _maxFontSize)
        {
            return font;
        }
        return new FontDescr(font.Name, font.PtSize + amount, font.Style);
    }

    #region DesignMode DragDrop

    // handle a dragenter event
    public override void OnDragEnter(DragEventArgs? e)
    {
        if (_currentUiOp == null || !_currentUiOp.SupportDragDrop())
        {
            base.OnDragEnter(e);
            return;
        }
        var transformedArgs = ScreenToPage(e);
        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnDragEnter(transformedArgs, ref newOp);
            return (result, newOp);
        });
        e.Effect = transformedArgs.Effect;
    }

    // handle a dragover event
    public override void OnDragOver(DragEventArgs? e)
    {
        if (_currentUiOp == null || !_currentUiOp.SupportDragDrop())
        {
            base.OnDragOver(e);
            return;
        }
        var transformedArgs = ScreenToPage(e);
        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnDragOver(transformedArgs, ref newOp);
            return (result, newOp);
        });
        e.Effect = transformedArgs.Effect;
    }

    // handle a dragdrop event
    public override void OnDragDrop(DragEventArgs? e)
    {
        if (_currentUiOp == null || !_currentUiOp.SupportDragDrop())
        {
            base.OnDragDrop(e);
            return;
        }
        var transformedArgs = ScreenToPage(e);
            InvokeAndHandleOpResult(() =>
                {
            var newOp = (IOp?) null;
            var result = _currentUiOp.OnDragDrop(transformedArgs, ref newOp);
            return (result, newOp);
        });
        e.Effect = transformedArgs.Effect;
    }

    // handle a dragleave event
    public override void OnDragLeave(EventArgs? e)
    {
        if (_currentUiOp == null || !_currentUiOp.SupportDragDrop())
        {
            base.OnDragLeave(e);
            return;
        }
        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnDragLeave(e, ref newOp);
            return (result, newOp);
        });
    }

    #endregion

    // handle losing focus
    public override void OnLostFocus()
    {
        if (_currentUiOp == null)
            return;

        InvokeAndHandleOpResult(() =>
        {
            var newOp = (IOp?)null;
            var result = _currentUiOp.OnLostFocus(ref newOp);
            return (result, newOp);
        });
    }

#region framework for executing commands

    // returns the first atom whose founding parent with the specified capabilities eCapablities contains the point p
    // in -- point is in the coordinate system of the top page (screen coords)
    protected internal Atom.Atom? GetParentAtom(Point p, out Point clientOfs)
    {
        // The hit test finds only atoms that can take children and be selected.
        var atom = HitTest(p, Capability.AcceptChildren | Capability.Selectable);
        if (atom != null)
        {
            // Convert to atom client coordinates
            Point tempP = p;
            // The point is mapped into the atom and then shifted by ClientRect, so clientOfs is
            // relative to the atom's client area and not its outer frame.
            Atom.Atom.MapPoint(null, false, atom, false, ref tempP);
            Rectangle rc = atom.ClientRect;
            tempP.X -= rc.X;
            tempP.Y -= rc.Y;
            clientOfs = tempP;
            return atom;
        }

        clientOfs = default;
        return null;
    }

    // adds the specified child atom to the specified to parent if possible
    // returns true if successful or false if not
    // point is in local pane coordinates; child also in local pane coordinates
    protected internal bool AtomAdd(Atom.Atom atom, Point p, bool bSelect)
    {
        return AtomAdd(atom, p, false, bSelect, false, true);
    }

    // point is in local pane coordinates; child also in local pane coordinates
    protected internal bool AtomAdd(Atom.Atom atom, Point p, bool bOnlyParentToPage, bool bSelect, bool bAppend, bool bNotify)
    {
        Atom.Atom? newParent;
        if (bOnlyParentToPage)
        {
            newParent = HitTestForPage(p, Capability.None, atom);
        }
        else
        {
            newParent = HitTestForParent(p, Capability.None, atom, null);
        }

        if (newParent == null)
            return false;

        AtomAdd(atom, p, (AtomOpen) newParent, bSelect, bAppend, bNotify);
        return true;
    }

    // point is in local pane coordinates; child also in local pane coordinates
    protected internal void AtomAdd(Atom.Atom atom, Point p, AtomOpen? newParent, bool bSelect, bool bAppend, bool bNotify)
    {
        // The point is converted to page coordinates so the snap aligns with the page grid at any
        // zoom, and then converted back to screen coordinates for the insert position.
        p = ScreenToPage(p);
        SnapToGrid(ref p);
        var pScreen = PageToScreenF(p);

        if (newParent != null)
        {
            var insertPos = newParent.GetInsertPos(new RectangleF(pScreen, atom.BoundingBox.Size));
            newParent.InsertAtPos(atom, insertPos, atom.Parent);
        }

        atom.MainWindow.Invalidate();

        // A failed placement (no parent) is never selected.
        if (bSelect && newParent != null)
        {
            SelectionAdd(atom, bAppend, bNotify, true);
        }
    }

    // determines what atom the point currently targets; this can return a type of null
    protected internal Atom.Atom? HitTest(Point point, Capability eCapabilities)
    {
        return _targetAtom.HitTest(point, eCapabilities, HitTestContext.Unspecified);
    }

    // returns the first atom whose founding parent with the specified capabilities eCapablities contains the point p
    // in -- point is in the coordinate system of the top page (screen coords)
    protected internal Atom.Atom? HitTestForParent(Point point, Capability eCapabilities, Atom.Atom child, Atom.Atom.AtomCallbackDelegate? eligibleParent)
    {
        return UiOp.HitTestForParent(_targetAtom, point, eCapabilities | Capability.AcceptChildren, child, eligibleParent);
    }

    // returns the first atom whose founding parent with the specified capabilities eCapablities contains the point p
    // in -- point is in the coordinate system of the top page (screen coords)
    protected internal Atom.Atom? HitTestForPage(Point point, Capability eCapabilities, Atom.Atom child)
    {
        var clientOfs = default(Point);
        return _targetAtom.HitTest(point, ref clientOfs, eCapabilities | Capability.AcceptChildren | Capability.Selectable, HitTestContext.Unspecified, atom => atom is Page && atom.CanAddChild(child));
    }

    // toggles selection of the atom's text (currently does nothing)
    public void SetLabelTextSelection(bool select)
    {

    }

    // checks children of the specified atom and adjusts the selection list to contain only valid children
    protected bool SelectionValidateChildren(Atom.Atom atom)
    {
        var found = false;
        if (atom.HasChildren)
        {
            var children = ((AtomOpen)atom).Children;
            for (var i = 0; i < children.Count; i++)
            {
                // The recursion continues below every child, so selected atoms at any depth under
                // the container are removed.
                if (children[i].Selected && SelectionRemove(children[i], false, true))
                {
                    found = true;
                }
                SelectionValidateChildren(children[i]);
            }
        }
        return found;
    }

    // checks the atom's parent and children and adjusts the selection list to those atoms are contained within the list
    protected void SelectionValidate(Atom.Atom atom)
    {
        if (atom == null)
            return;

        var found = false;

        for (var parent = atom.Parent; parent != null; parent = parent.Parent)
        {
            // Every selected ancestor is dropped. Ancestors are tested in both directions, so an
            // atom and a container that holds it are never selected together.
            if (parent.Selected && SelectionRemove(parent, false, true))
            {
                found = true;
            }
        }

        if (SelectionValidateChildren(atom))
        {
            found = true;
        }
        SelectionChangeNotify(found);
    }

    // adds the specified atom to the selection list
    public DesignSelection? SelectionAdd(Atom.Atom atom, bool bAppend = false, bool bDraw = true)
    {
        return SelectionAdd(atom, bAppend, true, bDraw);
    }

    // adds the specified atom to the selection list
    public DesignSelection? SelectionAdd(Atom.Atom atom, bool bAppend, bool bNotify, bool bDraw)
    {
        // Without append, the selection is replaced, so any previous selection is cleared even
        // when atom is null or was already selected.
        if (!bAppend)
        {
            SelectionsRemoveAll(false, bDraw);
        }
        else
        {
            SetLabelTextSelection(false);
        }

        // null is returned for null or an atom that is already selected. SelectionToggle relies on
        // this to remove an atom that is already selected.
        if (atom == null || _selectionList.Contains(atom))
            return null;

        if (bAppend)
        {
            // When appending, any selected ancestors or descendants of the atom are deselected
            // first, so the list never holds an atom together with a container of it.
            SelectionValidate(atom);
        }

        atom.Selected = true;

        // The style depends on the position in the list: only index 0 gets the "First" frame.
        var style = GetSelectionStyle(atom, _selectionList.Count);
        var selection = _selectionList.Add(style, atom);
        SetLabelTextSelection(true);

        if (selection != null && bDraw)
        {
            SelectionInvalidate(selection);
        }

        SelectionChangeNotify(bNotify);
        return selection;
    }

    private SelectionFrameStyle GetSelectionStyle(Atom.Atom atom, int index)
    {
        // While an edit-in-place is running no frame is drawn, so it does not cover the editor.
        if (_currentUiOp is UiEditInPlaceOp)
        {
            return SelectionFrameStyle.None;
        }

        // Atoms that can resize or rotate get frames with handles. The first selected atom gets
        // its own frame style.
        if (atom.HasCapability(Capability.Sizable))
        {
            // icon is displayed in upper left corner
            return index == 0 ? SelectionFrameStyle.FirstSelectionResize : SelectionFrameStyle.SelectionResize;
        }

        // icon is displayed in the upper left corner
        return index == 0 ? SelectionFrameStyle.FirstSelection : SelectionFrameStyle.Selection;
    }

    // adds atoms within the specified rectangle meeting capabilities eCapabilities and matching the type of the first atom in the rectangle
    protected internal bool SelectionAdd(Rectangle rect, Capability eCapabilities, bool bAppend, bool bDraw = true)
    {
        return SelectionAdd(rect, typeof(Atom.Atom), eCapabilities, bAppend, bDraw);
    }

    // adds atoms within the specified rectangle meeting capabilities eCapabilities and the specified type
    protected internal bool SelectionAdd(Rectangle rect, Type type, Capability eCapabilities, bool bAppend, bool bDraw)
    {
        if (!bAppend)
        {
            SelectionsRemoveAll(false, bDraw);
        }

        var found = _targetAtom.HitTest(rect, eCapabilities, _designMngr.SelectionType == SelectionType.Crossing, atom =>
        {
            var atomType = atom.GetType();
            // The predicate adds each matching atom as it is hit. Subclasses of type also match,
            // so passing typeof(Atom.Atom) accepts every atom.
            return (atomType == type || atomType.IsSubclassOf(type)) && SelectionAdd(atom, true, false, bDraw) != null;
        }) > 0;

        // A replacing rectangle selection always notifies, even when nothing was hit, because the
        // old selection was cleared.
        SelectionChangeNotify(bAppend == false || found);

        return found;
    }

    // removes the specified atom from the selection list
    protected internal bool SelectionRemove(Atom.Atom atom, bool bDraw = true)
    {
        return SelectionRemove(atom, true, bDraw);
    }

    // removes the specified atom from the selection list
    public bool SelectionRemove(Atom.Atom atom, bool bNotify, bool bDraw)
    {
        if (atom == null)
            return false;

        // The flag is cleared before the lookup, so an atom flagged as selected but missing from
        // the list is still reset.
        atom.Selected = false;

        var selection = _selectionList.Find(atom);
        if (selection == null)
            return false;

        if (_selectionList.Count == 1)
        {
            SetLabelTextSelection(false);
        }

        if (bDraw)
        {
            SelectionInvalidate(selection);
            // When the first entry is removed, the next one is restyled as the new first before
            // the removal, so exactly one frame carries the first style.
            if (_selectionList.Count > 1 && selection == _selectionList[0])
            {
                _selectionList[1].Set(GetSelectionStyle(_selectionList[1].Atom, 0));
                SelectionInvalidate(_selectionList[1]);
            }
        }

        _selectionList.Remove(selection);
        SetLabelTextSelection(true);
        SelectionChangeNotify(bNotify);
        return true;
    }

    // removes all the selections from the list
    public void SelectionsRemoveAll(bool bDraw)
    {
        SelectionsRemoveAll(true, bDraw);
    }

    // removes all the selections from the list
    public void SelectionsRemoveAll(bool bNotify, bool bDraw)
    {
        SetLabelTextSelection(false);
        foreach (var selection in _selectionList)
        {
            selection.Atom.Selected = false;
        }

        if (bDraw)
        {
            SelectionsInvalidate();
        }

        _selectionList.Clear();
        SelectionChangeNotify(bNotify);
    }

    // toggles the specified atom in the selection list
    protected internal void SelectionToggle(Atom.Atom atom, bool bDraw)
    {
        // A null result means the atom was already selected (or was null), so the toggle removes
        // it instead.
        if (SelectionAdd(atom, true, bDraw) == null)
        {
            SelectionRemove(atom, bDraw);
        }
    }

    // moves the specified atom to the top of the selection list
    protected internal bool SelectionPromote(Atom.Atom atom, bool bDraw)
    {
        if (atom == null)
            return false;

        var selection = _selectionList.Find(atom);
        if (selection == null)
            return false;

        // Promoting the entry that is already first changes nothing and sends no notification.
        if (selection == _selectionList[0])
        {
            return true;
        }

        _selectionList[0].Set(GetSelectionStyle(_selectionList[0].Atom, 1));
        if (bDraw)
        {
            SelectionInvalidate(_selectionList[0]);
        }

        _selectionList.Remove(selection);
        _selectionList.Insert(0, selection);

        _selectionList[0].Set(GetSelectionStyle(_selectionList[0].Atom, 0));
        if (bDraw)
        {
            SelectionInvalidate(_selectionList[0]);
        }

        SelectionChangeNotify(true);
        return true;
    }

    // invalidates the specified selection
    protected internal void SelectionInvalidate(DesignSelection sel)
    {
        if (sel == null)
            return;
        sel.Invalidate(_targetAtom);
    }

    // updates the specified selection
    protected internal void SelectionUpdate(DesignSelection sel)
    {
        if (sel == null)
            return;
        sel.Update(_targetAtom);
    }

    // clears the selection list
    protected void SelectionsClear(bool bNotify, bool bDraw)
    {
        SetLabelTextSelection(false);
        if (bDraw)
        {
            SelectionsInvalidate();
        }

        _selectionList.Clear();
        SelectionChangeNotify(bNotify);
    }

    // rebuilds the selection list based on the resursion of the specified atom
    protected void SelectionsRebuild(Atom.Atom atom, bool bNotify, bool bDraw)
    {
        SetLabelTextSelection(false);
        SelectionsDoRebuild(atom, bDraw);
        SetLabelTextSelection(true);
        if (bNotify)
        {
            SelectionChangeNotify(true);
        }
    }

    // rebuilds the selection list
    protected void SelectionsDoRebuild(Atom.Atom? atom, bool bDraw)
    {
        if (atom == null)
            return;

        // The list is rebuilt from each atom's Selected flag, for example after undo or redo has
        // restored a page. The walk is depth-first, so list order follows tree order.
        if (atom.Selected)
        {
            SelectionAdd(atom, true, false, bDraw);
        }

        if (atom.HasChildren)
        {
            var children = ((AtomOpen) atom).Children;
            for (var i = 0; i < children.Count; i++)
            {
                SelectionsDoRebuild(children[i], bDraw);
            }
        }
    }

    // performs bookkeeping for any page editing operation
    protected internal void PostPageEdit(Page pg)
    {
        MakeDirty(pg);
        SelectionChangeNotify();
    }

    // notifies ui about a change in the selection
    protected internal void SelectionChangeNotify()
    {
        SelectionChangeNotify(true);
    }

    // notifies ui about a change in the selection
    protected void SelectionChangeNotify(bool bNotify)
    {
        if (!bNotify)
            return;

        SetCoordinateText(null);

        // The ids are captured on the calling thread before the listener runs on a thread pool
        // task. Later changes to the list therefore do not change what the listener receives.
        var uniqueIds = GetSelectionListUniqueIds();
        Task.Factory.StartNew(() => { this.SelectionListChanged?.Invoke(uniqueIds); });

        // The atom commander receives the list object itself, not a snapshot.
        AtomCommander?.SendCommandAsync(new SetSelectedAtomsCommand(_selectionList));
    }

    // invalidates the drawing of the selection list
    protected void SelectionsInvalidate()
    {
        _selectionList.Invalidate(_targetAtom);
    }

    // updates all selections
    protected internal void SelectionsUpdate()
    {
        SelectionsUpdate(false);
    }

    protected internal void SelectionsUpdate(bool updateStyles)
    {
        if (updateStyles)
        {
            var index = 0;
            foreach (var selection in _selectionList)
            {
                selection.Update(_targetAtom, GetSelectionStyle(selection.Atom, index++));
            }

            SelectionChangeNotify(true);
        }
        else
        {
            _selectionList.Update(_targetAtom);
        }
    }

    // deletes all the atoms in the selection list
    protected internal void SelectionsDelete()
    {
        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            // Undeletable atoms survive, but the whole list is still cleared afterwards, so they
            // end up deselected.
            if (!atom.HasCapability(Capability.UNDELETABLE))
            {
                // MakeDirty runs while the atom still has a parent, because PageOf needs the chain
                // to find the page.
                MakeDirty(atom);
                atom.BeforeDelete();
                // BeforeDelete runs while the atom is still attached. The parent link is cut
                // before Dispose, so the disposed atom is no longer in the tree.
                atom.Parent = null;
                atom.Dispose();
            }
        }

        SelectionsClear(true, true);
    }

    // fills with the parent with the atom's selected child
    protected internal void SelectionFill()
    {
        // The fill acts only on the first selection, and only when that atom has a parent to fill.
        if (_selectionList.Count <= 0 || _selectionList[0].Atom.Parent == null)
            return;

        var selection = _selectionList[0];
        selection.Atom.Parent.FillWith(selection.Atom);
        MakeDirty(selection.Atom.Parent);
        SelectionsUpdate(true);
    }

    // shows all atoms in the selection list (displaying connection cursors)
    protected internal void SelectionsShow(bool show)
    {
        _selectionList.Show(_targetAtom, show);
        // Showing or hiding the frames also re-sends the selected atoms to the atom commander.
        AtomCommander?.SendCommandAsync(new SetSelectedAtomsCommand(_selectionList));        
    }

    // determines if a style can be copied
    protected internal bool ClipboardCanCopyStyle()
    {
        return _selectionList.Count == 1;
    }

    // determines if a style can be pasted
    protected internal bool ClipboardCanPasteStyle()
    {
        return _selectionList.Count > 0 && _designMngr.ClipboardStyle != null;
    }

    // copies the first atom in the selection to the clipboard
    protected internal void ClipboardCopyStyle()
    {
        if (!ClipboardCanCopyStyle())
            return;

        // Only a selection of exactly one atom can provide a style, because ClipboardCanCopyStyle
        // requires a count of 1.
        _designMngr.ClipboardStyle = _selectionList[0].Atom.CopyStyle();
    }

    // pastes the style in the clipboard to all atoms selected
    protected internal void ClipboardPasteStyle()
    {
        if (!ClipboardCanPasteStyle())
            return;

        foreach (var selection in _selectionList)
        {
            selection.Atom.PasteStyle(_designMngr.ClipboardStyle);
            MakeDirty(selection.Atom);
        }
    }

    // determines if the selections in the selection list can be copied
    protected internal bool ClipboardCanCopySelections()
    {
        // Copying is possible as soon as one selected atom can be deleted. Undeletable atoms are
        // left out of the copy.
        for (var i = 0; i < _selectionList.Count; i++)
        {
            if (!_selectionList[i].Atom.HasCapability(Capability.UNDELETABLE))
            {
                return true;
            }
        }

        return false;
    }

    // cuts the atoms in the selection list to the clipboard
    protected internal void ClipboardCutSelections()
    {
        // A cut is refused as a whole if any selected atom is undeletable, even though the loop
        // below would skip such atoms.
        if (!ClipboardCanCopySelections() || !CanDeleteSelections())
            return;

        // The clipboard is cleared only after both checks pass, so a cut that is refused leaves
        // the previous clipboard contents in place.
        _designMngr.ClipboardClear();
        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            MakeDirty(atom);
            if (!atom.HasCapability(Capability.UNDELETABLE))
            {
                var parent = atom.Parent;
                if (parent == null)
                    Console.WriteLine("ClipboardCopySelections -> atom.Parent == null");
                // The flag is true when the parent is missing or can be deleted. It is handed to
                // ClipboardItem unchanged.
                var dontRecurAdd = parent == null || !parent.HasCapability(Capability.UNDELETABLE);
                // The clone is taken before the atom is detached, so the clipboard keeps the full
                // subtree.
                var clone = (Atom.Atom) atom.Clone();
                _designMngr.ClipboardList.Add(new ClipboardItem(clone, _owner.MainWindow, dontRecurAdd));
                // Detaching the atom from its parent removes it from the page.
                atom.Parent = null;
            }
        }
        // The cut atoms are detached and may have been parents of other selected atoms, so every
        // entry is dropped instead of being validated.
        SelectionsRemoveAll(true); // because parent may have been removed by atom.SetParent(null)
    }

    // copies the atoms in the selection list to the clipboard
    protected internal void ClipboardCopySelections()
    {
        if (!ClipboardCanCopySelections())
            return;

        _designMngr.ClipboardClear();
        var page = _owner.MainWindow.TopPage;
        var previousBox = new Rectangle(0, 0, 0, 0);
        var destinationBox = new Rectangle(0, 0, 0, 0);

        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            if (!atom.HasCapability(Capability.UNDELETABLE))
            {
                var parent = atom.Parent;
                if (parent == null)
                    Console.WriteLine("ClipboardCopySelections -> atom.Parent == null");
                var hitForParent = parent == null || !parent.HasCapability(Capability.UNDELETABLE);
                var clone = (Atom.Atom) atom.Clone();
                _designMngr.ClipboardList.Add(new ClipboardItem(clone, _owner.MainWindow, hitForParent));
                // Boxes are mapped into the coordinates of the top page in the same way as in
                // CalculateSelectionBounds. destinationBox becomes the union of all copied boxes.
                if (atom.Parent is not null && atom.Parent != page)
                {
                    previousBox = atom.ScreenRect;
                    page.ScreenToClient(ref previousBox);
                }
                else
                {
                    previousBox = atom.BoundingBox;
                }

                if (i == 0)
                {
                    destinationBox = previousBox;
                }
                else
                {
                    destinationBox = Rectangle.Union(destinationBox, previousBox);
                }
            }
        }
    }

    // converts bounding rectangle to the coordinates of the top page
    protected Rectangle BoundingBoxToTopPage(Atom.Atom atom)
    {
        var rect = atom.ScreenRect;
        atom.MainWindow.TopPage.ScreenToClient(ref rect);
        return rect;
    }

    // pastes the atoms in the clipboard onto the top page, optionally at the specified point
    protected internal void ClipboardPaste(PointF? pastePoint = null)
    {
        if (!_designMngr.ClipboardCanPaste())
            return;

        SelectionsRemoveAll(true, true);

        // With a paste point, the whole group is shifted by the distance from the first item's
        // rect to that point, so the items keep their positions relative to each other.
        var offset = PointF.Empty;
        if (pastePoint.HasValue)
        {
            var firstRect = CoordinateConverter.ScreenRectF(_designMngr.ClipboardList.First().Atom);
            offset = new PointF(pastePoint.Value.X - firstRect.X, pastePoint.Value.Y - firstRect.Y);
        }

        for (var i = 0; i < _designMngr.ClipboardList.Count; i++)
        {
            var item = _designMngr.ClipboardList[i];
            var atom = item.Atom;
            var page = _owner.MainWindow.TopPage;
            var sourceRect = CoordinateConverter.ScreenRectF(atom);
            var rect = sourceRect;
            // The source rect is first clamped inside the top page, so an item copied from a
            // larger page still pastes on screen.
            Atom.Atom.ValidateBoundingBox(ref rect, page.ScreenRect, new SizeF(rect.Width, rect.Height));
            var x = rect.X;
            var y = rect.Y;
            var center = new PointF(x + sourceRect.Width / 2f, y + sourceRect.Height / 2f);
            // The parent is picked by hit-testing the centre of the clamped rect. If no page
            // accepts the atom, the top page is used.
            var target = HitTestForPage(Point.Round(center), Capability.None, atom);
            if (target == null)
                target = page;

            // On a different page, the multiplier restarts at 1 and no cascade step is added.
            // offset keeps whatever value it had before this item.
            if (item.ContainingPage != target)
            {
                item.MainWindow = _owner.MainWindow;
                item.OffsetMultiplier = 1;
            }
            else if (!pastePoint.HasValue)
            {
                // Pasting again onto the same page moves each paste one step further, with a step
                // of GridSize, or 10 when snapping is off. With a grid of 10, the first paste is
                // offset by 10, the second by 20 and the third by 30, in page units.
                var step = (_designMngr.GridSnap ? _designMngr.GridSize : 10) * item.OffsetMultiplier;
                offset = new PointF(step, step);
                // The step is given in page units and only the scale is applied, so the cascade
                // looks the same at any zoom.
                ScalePageToScreen(ref offset);
                item.OffsetMultiplier++;
            }

            var location = new PointF(x + offset.X, y + offset.Y);
            // A new clone is made on every paste, so the item on the clipboard stays untouched and
            // can be pasted again.
            var clone = (Atom.Atom) atom.Clone();
            rect.Location = location;
            // The rect is clamped again after the offset, this time inside the target, so the
            // cascade cannot push an item outside its parent.
            Atom.Atom.ValidateBoundingBox(ref rect, target.ScreenRect, new SizeF(rect.Width, rect.Height));
            location = rect.Location;
            // The clone is parented to the page only when the item was not marked for parent
            // hit-testing. Notification is deferred until the loop ends.
            AtomAdd(clone, Point.Round(location), !item.HitTestForParent, true, true, false);
            clone.ValidateName();
            MakeDirty(clone);
        }

        SelectionChangeNotify(true);
    }

    // sets the status text in the parent window
    protected internal void SetStatusText(string statusText, StatusTextType type)
    {
        _appUi.SetStatusText(statusText, type);
    }

    // clones the current selections for transfer to another page (deep copy via Clone)
    // Returns list of (clone, bounding box in page coords) pairs
    private List<(Atom.Atom clone, Rectangle pageBoundingBox)> CloneSelectionsForTransfer(Page sourcePage, List<Atom.Atom>? originalAtoms)
    {
        var result = new List<(Atom.Atom, Rectangle)>();
        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            if (!atom.HasCapability(Capability.UNDELETABLE))
            {
                var clone = (Atom.Atom) atom.Clone();

                Rectangle pageBB;
                // Nested atoms report their BoundingBox relative to their own parent. Their screen
                // rect is mapped into the source page's client coordinates so that every entry
                // shares one coordinate system.
                if (atom.Parent != null && atom.Parent != sourcePage)
                {
                    pageBB = atom.ScreenRect;
                    sourcePage.ScreenToClient(ref pageBB);
                }
                else
                {
                    pageBB = atom.BoundingBox;
                }

                result.Add((clone, pageBB));
                // originalAtoms lines up one-for-one with the clones, and undeletable atoms are
                // skipped in both. Moves detach exactly the atoms that were copied.
                originalAtoms?.Add(atom);
            }
        }
        return result;
    }

    // places cloned atoms on the current page with an offset
    private void PlaceClonesOnCurrentPage(List<(Atom.Atom clone, Rectangle pageBoundingBox)> clonedAtoms, int offsetX, int offsetY)
    {
        foreach (var (clone, pageBB) in clonedAtoms)
        {
            var page = _owner.MainWindow.CurrentPage;
            // The stored box is in page client coordinates. It goes through local and screen
            // coordinates because AtomAdd expects a screen point and converts back itself.
            var sourceLocalPos = page.ClientToLocal(new Point(pageBB.X + offsetX, pageBB.Y + offsetY));
            var screenPos = PageToScreen(sourceLocalPos);
            AtomAdd(clone, screenPos, page, true, true, false);
            clone.ValidateName();
            MakeDirty(clone);
        }
    }

    // places cloned atoms on the specified page with an offset
    private void PlaceClonesOnPage(Page destPage, List<(Atom.Atom clone, Rectangle pageBoundingBox)> clonedAtoms, int offsetX, int offsetY)
    {
        foreach (var (clone, pageBB) in clonedAtoms)
        {
            // The insert position is in the client coordinates of the destination page, computed
            // from the bounding box of the source page plus the offset.
            var insertPos = new AtomInsertPos(new Point(pageBB.X + offsetX, pageBB.Y + offsetY), AtomOpen.LastZOrderInsertValue);
            // parentHint is null so InsertAtPos will HitTest at the insert position on the
            // destination page to find the correct parent.  Passing the source parent (which
            // isn't in the destination page's tree) would cause addIfNoHit to be skipped.
            destPage.InsertAtPos(clone, insertPos, null);
            clone.ValidateName();
            MakeDirty(clone);
        }
    }

    // places cloned atoms on a target page, wrapping in undo frames
    private void PlaceClonesOnPageWithUndo(Page destPage, List<(Atom.Atom clone, Rectangle pageBoundingBox)> clonedAtoms, int offsetX, int offsetY, string undoName)
    {
        // The page has to be tracked before its undo stack is requested, so that GetPageUndoStack
        // has a stack for this page id.
        _openPageManager.TrackPage(ApplicationMode.Design, destPage);
        var undoStack = _openPageManager.GetPageUndoStack(destPage.PageId);

        // Snapshot the original page state before making changes (only if stack is empty)
        if (undoStack.Size == 0)
        {
            var baseFrame = new UndoFrame(undoName);
            baseFrame.Add(destPage);
            undoStack.Add(baseFrame);
        }

        PlaceClonesOnPage(destPage, clonedAtoms, offsetX, offsetY);

        // The frame recorded after placement is the state that redo returns to.
        var undoFrame = new UndoFrame(undoName);
        undoFrame.Add(destPage);
        undoStack.Add(undoFrame);
    }

    // calculates an offset to keep selections within page bounds
    private static (int offsetX, int offsetY) CalculateOnPageOffset(Rectangle selectionBounds, Size pageClientSize)
    {
        // The offset stays 0 on any axis that already fits, so the content keeps its original
        // position on the destination page. For example, with Left 900, Right 1100 and a page
        // width of 1024, offsetX is -76.
        var offsetX = 0;
        var offsetY = 0;

        // The right and bottom edges are pulled back inside the page first. If the selection is
        // wider than the page, the left and top rule then overrides that and the overflow goes off
        // the right or bottom. For example, with bounds 0..200 on a page 150 wide, the offset
        // would be -50, but the left edge would land at -50, so the offset becomes 0.
        if (selectionBounds.Right > pageClientSize.Width)
        {
            offsetX = pageClientSize.Width - selectionBounds.Right;
        }
        if (selectionBounds.Left + offsetX < 0)
        {
            offsetX = -selectionBounds.Left;
        }

        if (selectionBounds.Bottom > pageClientSize.Height)
        {
            offsetY = pageClientSize.Height - selectionBounds.Bottom;
        }
        if (selectionBounds.Top + offsetY < 0)
        {
            offsetY = -selectionBounds.Top;
        }

        return (offsetX, offsetY);
    }

    // navigates to a page by ID and selects the root atom
    private Page? NavigateToPage(int pageId)
    {
        var destPage = _openPageManager.OpenPage(_owner.MainWindow, pageId);
        if (destPage == null)
            return null;

        if (destPage != _owner.MainWindow.CurrentPage)
        {
            _owner.MainWindow.ChangePage(destPage, false);
        }

        // Selecting the page itself makes it the only selected atom after navigation.
        SelectionAdd(destPage, false, true);
        return destPage;
    }

    // resolves the destination page size: activity default > source page > fallback
    private Size ResolveTransferPageSize(Page sourcePage)
    {
        var activityDefault = GetActivityDefaultPageSize();
        // A size from the activity is used only when both dimensions are positive. Otherwise the
        // source page size is tried, and then 1024x768.
        if (activityDefault.HasValue && activityDefault.Value is Size size1 && size1.Width > 0 && size1.Height > 0)
        {
            return activityDefault.Value;
        }
        var sourceSize = sourcePage?.Size;
        if (sourceSize.HasValue && sourceSize.Value is Size size2 && size2.Width > 0 && size2.Height > 0)
        {
            return sourceSize.Value;
        }
        return new Size(1024, 768);
    }

    // reads the default page size from the activity's design mode file (prefer activity over page)
    private Size? GetActivityDefaultPageSize()
    {
        var defaultPageSize = _owner.MainWindow.ProjectContext.RootProject?.Properties[ContentPropertyList.Type.DefaultPageSize];
        if (string.IsNullOrEmpty(defaultPageSize))
            return null;

        // The property has the form "WxH", for example "800x600" gives 800 by 600. Anything that
        // does not split into exactly two integers gives null.
        var parts = defaultPageSize.Split('x');
        if (parts.Length == 2 && int.TryParse(parts[0], out var w) && int.TryParse(parts[1], out var h))
            return new Size(w, h);

        return null;
    }

    // copies selected atoms to a new page
    protected internal void CopySelectionsToNewPage(bool navigateToDestination)
    {
        if (!ClipboardCanCopySelections())
            return;

        // Calculate bounding box of all selections
        var selectionBBox = CalculateSelectionBounds();
        if (selectionBBox.IsEmpty)
            return;

        var sourcePage = _owner.MainWindow.TopPage;
        var pageSize = ResolveTransferPageSize(sourcePage);

        // Clone all selections
        var clonedAtoms = CloneSelectionsForTransfer(sourcePage, null);
        if (clonedAtoms.Count == 0)
            return;

        // Create new page with activity default size if set, otherwise from source page
        var projectContext = _owner.MainWindow.ProjectContext;
        var newPageName = projectContext.RootProject.GenerateUniqueName(T("activities.contextMenu.newPage"), "{0} ({1})", false);
        var lastPage = projectContext.RootProject.LastPage();
        var props = new NewPageProps(projectContext.RootProject, lastPage, newPageName, pageSize);
        var localDestPage = Page.NewPage(_owner.MainWindow, props, (string)null);
        if (localDestPage == null)
            return;

        // Calculate position offset to center content on the new page
        var offsetX = (pageSize.Width - selectionBBox.Width) / 2 - selectionBBox.X;
        var offsetY = (pageSize.Height - selectionBBox.Height) / 2 - selectionBBox.Y;

        // NavigateToPage can return null, for example when the page cannot be opened. The code
        // then falls back to placing the clones on the page without switching to it.
        var destPage = navigateToDestination ? NavigateToPage(localDestPage.PageId) : null;

        if (destPage != null)
        {
            // Navigated: add directly to the current (new) page
            SelectionsRemoveAll(true, true);
            PlaceClonesOnCurrentPage(clonedAtoms, offsetX, offsetY);
            SelectionChangeNotify(true);
        }
        else
        {
            // Not navigating: add to destination page without switching (with undo)
            destPage = localDestPage;
            PlaceClonesOnPageWithUndo(localDestPage, clonedAtoms, offsetX, offsetY, "Copy to New Page");
        }

        // Save new page to disk
        destPage.Save();
        _appUi.PageUpdated(destPage);
    }

    // moves selected atoms to a new page
    protected internal void MoveSelectionsToNewPage(bool navigateToDestination)
    {
        if (!ClipboardCanCopySelections() || !CanDeleteSelections())
            return;

        // Calculate bounding box of all selections (before deletion)
        var selectionBBox = CalculateSelectionBounds();
        if (selectionBBox.IsEmpty)
            return;

        var sourcePage = _owner.MainWindow.TopPage;
        var pageSize = ResolveTransferPageSize(sourcePage);

        // Snapshot source page for undo (captures page state BEFORE any modifications)
        SetUndoPoint("Move to New Page", null);

        // Clone all selections and track which originals we'll need to delete
        var originalAtoms = new List<Atom.Atom>();
        var clonedAtoms = CloneSelectionsForTransfer(sourcePage, originalAtoms);
        if (clonedAtoms.Count == 0)
            return;

        // Create new page with activity default size if set, otherwise from source page
        var projectContext = _owner.MainWindow.ProjectContext;
        var newPageName = projectContext.RootProject.GenerateUniqueName(T("activities.contextMenu.newPage"), "{0} ({1})", false);
        var lastPage = projectContext.RootProject.LastPage();
        var props = new NewPageProps(projectContext.RootProject, lastPage, newPageName, pageSize);
        var localDestPage = Page.NewPage(_owner.MainWindow, props, (string)null);
        if (localDestPage == null)
            return;

        // Calculate position offset to center content on the new page
        var offsetX = (pageSize.Width - selectionBBox.Width) / 2 - selectionBBox.X;
        var offsetY = (pageSize.Height - selectionBBox.Height) / 2 - selectionBBox.Y;

        // Put copies on destination page
        var destPage = navigateToDestination ? NavigateToPage(localDestPage.PageId) : null;
        var navigated = destPage != null;

        if (navigated)
        {
            // Navigated: add directly to the current (new) page
            PlaceClonesOnCurrentPage(clonedAtoms, offsetX, offsetY);
            SelectionChangeNotify(true);
        }
        else
        {
            // Not navigating: add to destination page without switching (with undo)
            destPage = localDestPage;
            PlaceClonesOnPageWithUndo(localDestPage, clonedAtoms, offsetX, offsetY, "Move to New Page");
        }

        // Save new page to disk
        destPage.Save();
        _appUi.PageUpdated(destPage);

        // Delete originals from source page
        foreach (var orig in originalAtoms)
        {
            MakeDirty(orig);
            orig.Parent = null;
        }
        // After navigating, the selection belongs to the destination page and must stay. Without
        // navigating, the selection still holds the detached originals, so it is cleared.
        if (!navigated)
            SelectionsRemoveAll(true, true);

        // Save source page with deletions
        sourcePage.Save();
        _appUi.PageUpdated(sourcePage);
    }

    // copies selected atoms to an existing page
    protected internal void CopySelectionsToExistingPage(int pageId, bool navigateToDestination)
    {
        if (!ClipboardCanCopySelections())
            return;

        // Calculate bounding box of all selections
        var selectionBBox = CalculateSelectionBounds();
        if (selectionBBox.IsEmpty)
            return;

        var sourcePage = _owner.MainWindow.TopPage;

        // Clone all selections
        var clonedAtoms = CloneSelectionsForTransfer(sourcePage, null);
        if (clonedAtoms.Count == 0)
            return;

        Page? destPage;
        int offsetX;
        int offsetY;

        if (navigateToDestination)
        {
            // Navigate to destination and keep content within the page bounds
            destPage = NavigateToPage(pageId);
            if (destPage == null)
                return;

            SelectionsRemoveAll(true, true);

            (offsetX, offsetY) = CalculateOnPageOffset(selectionBBox, destPage.ClientRect.Size);
            PlaceClonesOnCurrentPage(clonedAtoms, offsetX, offsetY);
            SelectionChangeNotify(true);
        }
        else
        {
            // Not navigating: add to destination page without switching (with undo)
            destPage = _openPageManager.OpenPage(_owner.MainWindow, pageId);
            if (destPage == null)
                return;

            (offsetX, offsetY) = CalculateOnPageOffset(selectionBBox, destPage.ClientRect.Size);
            PlaceClonesOnPageWithUndo(destPage, clonedAtoms, offsetX, offsetY, "Copy to Existing Page");
        }

        // Save destination page
        destPage.Save();
        _appUi.PageUpdated(destPage);
    }

    // moves selected atoms to an existing page
    protected internal void MoveSelectionsToExistingPage(int pageId, bool navigateToDestination)
    {
        if (!ClipboardCanCopySelections() || !CanDeleteSelections())
            return;

        // Calculate bounding box of all selections (before deletion)
        var selectionBBox = CalculateSelectionBounds();
        if (selectionBBox.IsEmpty)
            return;

        var sourcePage = _owner.MainWindow.TopPage;

        // Snapshot source page for undo (captures page state BEFORE any modifications)
        SetUndoPoint("Move to Existing Page", null);

        // Clone all selections and track which originals we'll need to delete
        var originalAtoms = new List<Atom.Atom>();
        var clonedAtoms = CloneSelectionsForTransfer(sourcePage, originalAtoms);
        if (clonedAtoms.Count == 0)
            return;

        Page? destPage;
        int offsetX;
        int offsetY;

        if (navigateToDestination)
        {
            // Navigate to destination and keep content within the page bounds
            destPage = NavigateToPage(pageId);
            if (destPage == null)
                return;

            SelectionsRemoveAll(true, true);

            (offsetX, offsetY) = CalculateOnPageOffset(selectionBBox, destPage.ClientRect.Size);
            PlaceClonesOnCurrentPage(clonedAtoms, offsetX, offsetY);
            SelectionChangeNotify(true);
        }
        else
        {
            // Not navigating: add to destination page without switching (with undo)
            destPage = _openPageManager.OpenPage(_owner.MainWindow, pageId);
            if (destPage == null)
                return;

            (offsetX, offsetY) = CalculateOnPageOffset(selectionBBox, destPage.ClientRect.Size);
            PlaceClonesOnPageWithUndo(destPage, clonedAtoms, offsetX, offsetY, "Move to Existing Page");
        }

        // Save destination page FIRST (before touching source page)
        destPage.Save();
        _appUi.PageUpdated(destPage);

        // Delete originals from source page
        foreach (var orig in originalAtoms)
        {
            MakeDirty(orig);
            orig.Parent = null;
        }
        // This follows the same rule as the move to a new page. Only a selection that still points
        // at detached originals is cleared.
        if (!navigateToDestination)
            SelectionsRemoveAll(true, true);

        // Save source page with deletions
        sourcePage.Save();
        _appUi.PageUpdated(sourcePage);
    }

    // sets the status text based on the selected atom
    protected internal void SetStatusTextForSelection()
    {
        if (SingleButtonSelected())
        {
            SetStatusText("Type to set the button's label.  <Alt> Drag to copy.", StatusTextType.Help);
        }
        else
        {
            SetStatusText("Click or Click-and-Drag to select objects.  <Ctrl> Click to select multiple objects.  <Alt> Drag to copy.", StatusTextType.Help);
        }
    }

    // determines if only a single button is selected
    private bool SingleButtonSelected()
    {
        if (_selectionList.Count != 1)
            return false;
        return _selectionList[0].Atom is not null && _selectionList[0].Atom.GetType() == typeof(Button);
    }

    // creates a human-readable string for the specified rectangle
    private static string MakeCoordinateString(Rectangle r, UnitType unit, int unk)
    {
        var unitX = new Unit(r.X, UnitType.Pixel);
        var unitY = new Unit(r.Y, UnitType.Pixel);
        var unitW = new Unit(r.Width, UnitType.Pixel);
        var unitH = new Unit(r.Height, UnitType.Pixel);

        var x = unitX.To(unit);
        var y = unitY.To(unit);
        var w = unitW.To(unit);
        var h = unitH.To(unit);

        // A value equal to unk is shown as "?" instead of a number. "0.##" prints at most two
        // decimals, for example 12.5 prints as "12.5" and 40 prints as "40".
        return "X: " + (r.X == unk ? "?" : x.Value.ToString("0.##")) +
               "  Y: " + (r.Y == unk ? "?" : y.Value.ToString("0.##")) +
               "  W: " + (r.Width == unk ? "?" : w.Value.ToString("0.##")) +
               "  H: " + (r.Height == unk ? "?" : h.Value.ToString("0.##"));
    }

    public void SetCoordinateText(Rectangle? rect)
    {
        if (rect == null)
        {
            SetCoordinateTextDirect(null);
            return;
        }

        var l = new List<Rectangle>(1);
        l.Add(rect.Value);
        SetCoordinateTextDirect(l);
    }

    // sets the context sensitive information in the parent window status bar about the selection
    protected internal void SetCoordinateTextDirect(List<Rectangle>? rects)
    {
        var unit = _settingsCache.UnitType;
        // This is a sentinel value, not a coordinate. A field keeps it when the selected
        // rectangles disagree. For example, X values of 10 and 20 give X "?", while equal widths
        // still show the width.
        var unk = -1000000;

        // Rectangles passed in explicitly, for example during a drag, take priority over the
        // bounding boxes of the selected atoms.
        if (rects != null && rects.Count > 0)
        {
            // combines selections to create combined bounding box
            var rect = rects[0];
            for (var i = 1; i < rects.Count; i++)
            {
                var otherRect = rects[i];

                // Each field is compared against the running rect. Once a field has been set to
                // unk it stays unknown, because no real rectangle ever has that value.
                if (otherRect.X != rect.X)
                {
                    rect.X = unk;
                }
                if (otherRect.Y != rect.Y)
                {
                    rect.Y = unk;
                }
                if (otherRect.Width != rect.Width)
                {
                    rect.Width = unk;
                }
                if (otherRect.Height != rect.Height)
                {
                    rect.Height = unk;
                }
            }

            _appUi.SetStatusText(MakeCoordinateString(rect, unit, unk), StatusTextType.Selection);
        }
        else if (_selectionList.Count > 0)
        {
            // combines selections to create combined bounding box
            var rect = _selectionList[0].Atom.BoundingBox;
            for (var i = 1; i < _selectionList.Count; i++)
            {
                var otherRect = _selectionList[i].Atom.BoundingBox;

                if (otherRect.X != rect.X)
                {
                    rect.X = unk;
                }
                if (otherRect.Y != rect.Y)
                {
                    rect.Y = unk;
                }
                if (otherRect.Width != rect.Width)
                {
                    rect.Width = unk;
                }
                if (otherRect.Height != rect.Height)
                {
                    rect.Height = unk;
                }
            }

            _appUi.SetStatusText(MakeCoordinateString(rect, unit, unk), StatusTextType.Selection);
        }
        else
        {
            _appUi.SetStatusText(null, StatusTextType.Selection);
        }
    }

#endregion

#region Op-related methods

    // changes the current tool
    protected void InternalChangeTool(DesignToolType type)
    {
        if (_currentTool == type)
            return;

        CurrentTool = type;

        if (_designMngr.RevertToSelectorTool && CurrentDesignTool.IsDefaultTool)
        {
            _designMngr.DefaultTool = _currentTool;
        }
    }

    // does bookkeeping to ensure the given atom's page is marked as dirty, etc
    public void MakeSelectionsDirty()
    {
        foreach (var selection in _selectionList)
        {
            if (selection.Atom != null)
                MakeDirty(selection.Atom);
        }
    }

    // does bookkeeping to ensure the given atom's page is marked as dirty, etc
    public void MakeDirty(Atom.Atom atom)
    {
        // The UI is notified only when a page goes from clean to dirty, not on every edit.
        if (atom != null)
        {
            var page = atom.PageOf();
            if (page != null && !page.IsDirty)
            {
                page.IsDirty = true;
                _appUi.OnEditStatusChanged( _owner.MainWindow, true);
            }
        }
    }

    // forces an undo point to be recorded immediately
    public void SetUndoPoint(string name, Atom.Atom? atom)
    {
        // The owner snapshots the page itself. Marking the atom dirty is a separate step done only
        // when an atom is given.
        _owner.SetUndoPoint(name);

        if (atom != null)
        {
            MakeDirty(atom);
        }
    }

    // updates the most recent undo point, if any
    protected internal void UpdateUndoPoint()
    {
        // The newest undo frame is replaced with the current top page in place, so changes from a
        // running edit are added to the same undo step.
        var uf = new UndoFrame(null);
        uf.Add(_owner.MainWindow.TopPage);
        _owner.UndoStack?.UpdateCurrentItem(uf);
    }

    // determines the rectangle of bounding box of all selections
    private Rectangle CalculateSelectionBounds()
    {
        var sourcePage = _owner.MainWindow.TopPage;
        var bounds = Rectangle.Empty;
        var first = true;
        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            // Undeletable atoms are left out of the bounds, matching what the copy and move
            // commands actually transfer. A selection made only of them gives an empty rectangle,
            // and the caller stops.
            if (!atom.HasCapability(Capability.UNDELETABLE))
            {
                Rectangle rect;
                // Nested atoms are mapped through screen coordinates into the top page's client
                // coordinates, so all boxes are compared in one system.
                if (atom.Parent != null && atom.Parent != sourcePage)
                {
                    rect = atom.ScreenRect;
                    sourcePage.ScreenToClient(ref rect);
                }
                else
                {
                    rect = atom.BoundingBox;
                }
                if (first)
                {
                    bounds = rect;
                    first = false;
                }
                else
                {
                    bounds = Rectangle.Union(bounds, rect);
                }
            }
        }
        return bounds;
    }

    // calls the op at the mouse down and handles the OpResult appropriately
    protected internal void InvokeAndHandleOpResult(Func<(OpResult, IOp?)> opResult)
    {
        // Events can arrive while no main window is attached. In that case the op is never called.
        if (this._owner.MainWindow is null)
            return;

        // If the op throws, the mode is first returned to the default tool through a Cancel, and
        // the exception is then rethrown. Without this, a broken op would stay current and receive
        // every later event.
        try
        {
            var (result, newOp) = opResult();
            this.HandleOpResult(result, newOp);
        }
        catch
        {
            HandleOpResult(OpResult.Cancel, null);
            throw;
        }
    }

    // handles the specified OpResult appropriately
    protected internal void HandleOpResult(OpResult opResult, IOp? newOp)
    {
        // OpResult.None means the op wants to keep running, so the current op, cursor and
        // selection frames stay exactly as they are.
        if (opResult == OpResult.None)
            return;

        try
        {

            // oldOp is the op whose result is being handled here. It is the current op, or the
            // non-UI op executed just below, so the undo point below takes its name from whichever
            // op actually finished.
            IOp? oldOp = _currentUiOp;
            if (opResult == OpResult.NewOp)
            {
                // A UI op becomes the current op and takes over all later input. The finally block
                // still runs on this early return, so selection frames are refreshed even when
                // only the op is swapped.
                var newUiOp = newOp as UiOp;
                if (newUiOp != null)
                {
                    _currentUiOp = newUiOp;
                    return;
                }

                // A non-UI op (alignment, delete, clipboard and so on) runs to completion right
                // here. A NewOp it returns is treated as Cancel, so one command can never chain
                // into another, and the tool always falls back to the default afterwards.
                opResult = newOp.Execute();
                oldOp = newOp;
                if (opResult == OpResult.NewOp)
                {
                    opResult = OpResult.Cancel;
                }
            }

            // Every op that finishes, by cancel, done or save, resets the cursor, whatever the op
            // had set while it ran.
            CursorSet(AtomCursors.Default);
            if (opResult == OpResult.Cancel || opResult == OpResult.Done)
            {
                Focus();
            }
            else if (opResult == OpResult.Save)
            {
                Focus();
                var op = oldOp as UiEditInPlaceOp;
                // Only an edit-in-place that never changed anything skips the undo point. Every
                // other saved op records one, so undo steps back over exactly one completed
                // action.
                if (op == null || op.DidEdit)
                {
                    SetUndoPoint(oldOp.Name, null);
                }

                // A Save may hand over a follow-up UI op, which becomes current instead of the
                // default tool's op. The tool is still reset to the default first.
                var uiOp = newOp as UiOp;
                if (uiOp != null)
                {
                    _currentUiOp = null;
                    InternalChangeTool(DesignMngr.DefaultTool);
                    _currentUiOp = uiOp;
                    return;
                }
            }

            // The current op is cleared before InternalChangeTool, so the tool setter has no old
            // op to cancel. Without this, an op that has already finished would receive a Cancel.
            _currentUiOp = null;
            InternalChangeTool(DesignMngr.DefaultTool);
            _currentUiOp = CreateToolOp(_currentTool);
        }
        finally
        {
            // This runs on every path, including early returns and exceptions, so frame styles
            // always match the current op. For example, frames are hidden while an edit-in-place
            // is the current op.
            SelectionsUpdate(true);
        }
    }

    // creates an op instance based on the type of the specified tool
    protected UiOp? CreateToolOp(DesignToolType toolType)
    {
        return CreateToolOp(_designMngr.ToolList[toolType]);
    }

    // creates an op instance based on the type of the specified tool
    protected UiOp? CreateToolOp(DesignTool tool)
    {
        // A missing tool gives null here, while every known tool whose op cannot be built falls
        // back to the selection op below. A freeform tool without an atom definition is one such
        // case.
        if (tool is null)
            return null;

        UiOp? uiOp = null;

        switch (tool.OpType)
        {
            case DesignOpType.Selection:
                uiOp = new UiSelectionOp(this, false, null);
                break;
            case DesignOpType.DynamicSelection:
                uiOp = new UiSelectionOp(this, true, null);
                break;
            case DesignOpType.RectArray:
                uiOp = new UiArrayOp(this, UiArrayOp.Type.Rectangular);
                break;
            case DesignOpType.CircArray:
                uiOp = new UiArrayOp(this, UiArrayOp.Type.Circular);
                break;
            case DesignOpType.GenericPlacement:
                uiOp = new UiAtomPlacementOp(this, CurrentDesignTool);
                break;
            case DesignOpType.FreeformCreation:
                if (tool.AtomDefinition != null)
                {
                    var adapter = new Rubicon.Design.DesignToolProviders.DesignToolAtomToolProvider(tool, TranslationService);
                    // Only the first atom provided by the tool is used as the freeform template.
                    var fb = (FreeformButton) adapter.GetToolAtoms(_owner.MainWindow)[0].TargetAtom;
                    fb.ValidateName();
                    uiOp = new UiFreeformCreationOp(this, fb);
                }

                break;
            case DesignOpType.Zoom:
                uiOp = new ZoomOp(this);
                break;
            case DesignOpType.Pan:
                uiOp = new PanOp(this);
                break;
            case DesignOpType.ScanOrder:
                uiOp = new ScanOrderOp(this, _owner.MainWindow);
                break;
        }

        // No op was created; fall back to the selection op
        if (uiOp is null)
        {
            uiOp = new UiSelectionOp(this, false, null);
        }

        return uiOp;
    }

    // cancels the current op
    protected void CancelCurOp(OpCancelReason reason)
    {
        if (_currentUiOp == null)
            return;

        _currentUiOp.Cancel(reason);
    }

    // converts screen coordinates to page coordinates
    private MouseEventArgs? ScreenToPage(MouseEventArgs? e)
    {
        var p = ScreenToPage(new Point(e.X, e.Y));
        var x = new MouseEventArgs
        (
            button: e.Button, clicks: e.Clicks, x: p.X, y: p.Y, delta: e.Delta
        );
        return x;
    }

    private DragEventArgs? ScreenToPage(DragEventArgs? e)
    {
        var p = ScreenToPage(new Point(e.X, e.Y));
        var z = new DragEventArgs
        (
            data: e.Data, keyState: e.KeyState, x: p.X, y: p.Y, allowedEffect: e.AllowedEffect, effect: e.Effect
        );
        return z;
    }

#endregion

#region direct references to Computer class methods and constants
    // converts a point from page to screen coordinates
    public Point PageToScreen(Point pt)
    {
        var page = _owner.MainWindow.CurrentPage;
        if (page == null)
            return pt;
        page.LocalToScreen(ref pt);
        return pt;
    }

    // converts a point from screen to page coordinates
    public Point ScreenToPage(Point pt)
    {
        var page = _owner.MainWindow.CurrentPage;
        if (page == null)
            return pt;
        page.ScreenToLocal(ref pt);
        return pt;
    }

    // converts a rectangle from page to screen coordinates
    public Rectangle PageToScreen(Rectangle rect)
    {
        var page = _owner.MainWindow.CurrentPage;
        if (page == null)
            return rect;
        page.LocalToScreen(ref rect);
        return rect;
    }

    // converts a rectangle from screen to page coordinates
    public Rectangle ScreenToPage(Rectangle rect)
    {
        var page = _owner.MainWindow.CurrentPage;
        if (page == null)
            return rect;
        page.ScreenToLocal(ref rect);
        return rect;
    }

    // converts a PointF from page to screen coordinates
    public PointF PageToScreenF(PointF pt)
    {
        var page = _owner.MainWindow.CurrentPage;
        return page == null ? pt : CoordinateConverter.PageToScreenF(pt, page);
    }

    // converts a PointF from screen to page coordinates
    public PointF ScreenToPage(PointF pt)
    {
        var page = _owner.MainWindow.CurrentPage;
        return page == null ? pt : CoordinateConverter.ScreenToPageF(pt, page);
    }

    // converts a RectangleF from page to screen coordinates
    public RectangleF PageToScreenF(RectangleF rect)
    {
        var page = _owner.MainWindow.CurrentPage;
        return page == null ? rect : CoordinateConverter.PageToScreenF(rect, page);
    }

    // converts a RectangleF from screen to page coordinates
    public RectangleF ScreenToPageF(RectangleF rect)
    {
        var page = _owner.MainWindow.CurrentPage;
        return page == null ? rect : CoordinateConverter.ScreenToPageF(rect, page);
    }

#endregion

#region Menu Commands
    // Event handler for the "Create Popup Window Link" action.
    // This is a stub implementation and does not perform any functionality yet.
    private void OnCreatePopupLink(object? sender, EventArgs e)
    {
        // stub
    }

    // Event handler for the "Open Internal Page" action.
    // This is a stub implementation and does not perform any functionality yet.
    private void OnOpenPage(object? sender, EventArgs e)
    {
        // stub
    }

    // Adds a new tab to all selected TabControl atoms
    public void AddTab()
    {
        foreach (var selection in _selectionList)
        {
            if (selection.Atom is TabControl tabControl)
            {
                OnTabAdd(tabControl);
            }
        }
    }

    // Removes the current tab from all selected TabControl atoms
    public void RemoveTab()
    {
        foreach (var selection in _selectionList)
        {
            if (selection.Atom is TabControl tabControl)
            {
                OnTabRemove(tabControl);
            }
        }
    }

    // Adds a new tab page to the specified TabControl
    private void OnTabAdd(TabControl? tabControl)
    {
        if (tabControl == null)
            return;

        // Add a new tab with default text
        tabControl.TabPageCollection.Add(T("activities.contextMenu.newTab"));
        SetUndoPoint("New Tab", tabControl);
    }

    // Removes the current tab page from the specified TabControl
    private void OnTabRemove(TabControl? tabControl)
    {
        if (tabControl == null)
            return;

        // Remove the currently selected tab
        tabControl.TabPageCollection.Remove(tabControl.GetActiveTab());
        SetUndoPoint("Remove Tab", tabControl);
    }

    // Selects a specific tab page by index
    private void OnTabSelect(TabControl? tabControl, int tabIdx)
    {
        if (tabControl == null)
            return;

        // Set the active tab to the specified index
        tabControl.SetActiveTab(tabIdx);
        MakeDirty(tabControl);
    }

    private void OnEditInEditor(SmartSym smartSym)
    {
        if (smartSym.SymbolRef != null)
        {
            EditSymbolSelected?.Invoke(this, (smartSym.UniqueId, smartSym.SymbolId));
        }
    }

    private bool AddContextMenuItems(PopupMenu menu, Atom.Atom? atom)
    {
        if (menu == null || atom == null)
            return false;

        // Add tab-specific menu items if the atom is a TabControl
        if (atom is TabControl tabControl)
        {
            // Add option to create a new tab
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.addTab"), (() => OnTabAdd(tabControl)), PopupMenuItemType.Normal));

            // Add option to remove the current tab if there's more than one tab
            if (tabControl.Children.Count > 1)
            {
                menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.removeTab"), (() => OnTabRemove(tabControl)), PopupMenuItemType.Normal));

                // Add submenu for selecting specific tabs
                var tabSelectionMenu = new PopupMenuItem(T("activities.contextMenu.selectTab"), PopupMenuItemType.SubMenu);
                for (var i = 0; i < tabControl.Children.Count; i++)
                {
                    var tab = tabControl.Children[i] as Tab;
                    var tabIndex = i; // Capture the index for the closure
                    tabSelectionMenu.Children.Add(new PopupMenuItem($"({i + 1}) {tab.SmartSymbol.Text}", (() => OnTabSelect(tabControl, tabIndex)), PopupMenuItemType.Normal));
                }

                menu.Items.Add(tabSelectionMenu);
            }

            var tabSmartSym = tabControl.GetActiveTab();
            // The symbol editor entry appears for the active tab only when its symbol has a
            // reference.
            if (tabSmartSym.SmartSymbol.SymbolRef != null)
            {
                menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.symbolEditor"), (() => OnEditInEditor(tabSmartSym.SmartSymbol)), PopupMenuItemType.Normal));
            }

            return true;
        }
        else if (atom is SmartSym smartSym && smartSym.SymbolRef != null)
        {
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.symbolEditor"), (() => OnEditInEditor(smartSym)), PopupMenuItemType.Normal));

            return true;
        }
        else if (atom is Button button && button.SymbolRef != null && button.SmartSymbol != null)
        {
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.symbolEditor"), (() => OnEditInEditor(button.SmartSymbol)), PopupMenuItemType.Normal));

            return true;
        }

        return false;
    }

    public bool EditAtom(Atom.Atom atom)
    {
        if (atom == null)
        {
            return false;
        }

        SelectionAdd(atom, false, true);
        OnEditActions();
        // false is returned even when an atom was selected and the actions dialog was requested.
        return false;
    }

    public void DesignToolsContextMenu(List<PopupMenuItem> items)
    {
        items.Add(new PopupMenuItem(T("activities.contextMenu.selectorTool"), OnMenuSelectorTool, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(T("activities.contextMenu.quickSelectionTool"), OnMenuDynamicSelectorTool, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(T("activities.contextMenu.rectangularSprayTool"), OnMenuSprayTool, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(T("activities.contextMenu.circularSprayTool"), OnMenuCircSprayTool, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(T("activities.contextMenu.scanOrderTool"), OnMenuScanOrderTool, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(PopupMenuItemType.Separator));

        items.Add(new PopupMenuItem(T("activities.contextMenu.actualSize"), OnMenuActualSize, PopupMenuItemType.Normal));
        items.Add(new PopupMenuItem(T("activities.contextMenu.fitToScreen"), OnMenuFitScreen, PopupMenuItemType.Normal));
    }

    public void SelectionMenu(PopupMenu menu)
    {
        if (menu == null)
            return;

        var n = _selectionList.Count;
        Atom.Atom? singleAtom = null;
        if (n == 1)
        {
            singleAtom = _selectionList[0].Atom;
        }

        // Add atom specific menu items
        if (AddContextMenuItems(menu, singleAtom))
        {
            menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
        }

        // add design tool section here
        {
            var toolsMenu = new PopupMenuItem(T("activities.contextMenu.tools"), PopupMenuItemType.SubMenu);
            DesignToolsContextMenu(toolsMenu.Children);
            menu.Items.Add(toolsMenu);
        }

        // These counters decide which menu sections appear. n_unselectable counts atoms that are
        // not undeletable. p1 is set when any atom sits in a grid layout, which hides the
        // z-order and alignment commands.
        var n_resizable = 0;
        var n_unselectable = 0;
        var n_normal = 0;
        var n_locked = 0;
        var n_unlocked = 0;
        var p1 = false;
        for (var i = 0; i < n; i++)
        {
            var atom = _selectionList[i].Atom;
            if (atom.HasCapability(Capability.Sizable))
                n_resizable++;
            if (!atom.HasCapability(Capability.UNDELETABLE))
                n_unselectable++;
            if (atom.Parent != null && atom.Parent.LayoutType == AtomLayoutType.Grid)
                p1 = true;
            if (atom.Locked)
                n_locked++;
            else
                n_unlocked++;
        }

        menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.editActions"), OnEditActions, PopupMenuItemType.Normal));
        if (CanHaveContents())
        {
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.selectContents"), OnSelectContents, PopupMenuItemType.Normal));
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.clearContents"), OnClearContents, PopupMenuItemType.Normal));
        }

        if (CanSelectParent())
        {
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.selectParent"), OnSelectParent, PopupMenuItemType.Normal));
        }


        menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
        menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.undo"), OnMenuUndo, PopupMenuItemType.Normal));
        menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.redo"), OnMenuRedo, PopupMenuItemType.Normal));
        // p2 records whether a separator has already been added before the clipboard group, so
        // that group gets only one separator.
        var p2 = false;
        if (CanDeleteSelections())
        {
            menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            p2 = true;
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.delete"), OnDelete, PopupMenuItemType.Normal));
        }

        if (ClipboardCanCopySelections())
        {
            if (!p2)
            {
                menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            }

            p2 = true;
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.cut"), OnMenuCut, PopupMenuItemType.Normal));

            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.copy"), OnMenuCopy, PopupMenuItemType.Normal));
            n_normal = 1;
        }

        if (_designMngr.ClipboardCanPaste())
        {
            if (!p2)
            {
                menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            }

            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.paste"), OnMenuPaste, PopupMenuItemType.Normal));
            n_normal = 1;
        }

        if (ClipboardCanCopyStyle())
        {
            if (!p2)
            {
                menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            }

            p2 = true;
            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.copyStyle"), OnMenuCopyStyle, PopupMenuItemType.Normal));
            n_normal = 1;
        }

        if (ClipboardCanPasteStyle())
        {
            if (!p2)
            {
                menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            }

            menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.pasteStyle"), OnMenuPasteStyle, PopupMenuItemType.Normal));
            n_normal = 1;
        }

        if (ClipboardCanCopySelections())
        {
            menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            p2 = true;

            var copyMenu = new PopupMenuItem(T("activities.contextMenu.copyTo"), PopupMenuItemType.SubMenu);
            copyMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.newPage"),                () => OnMenuCopyToNewPage(false), PopupMenuItemType.Normal));
            copyMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.newPageAndNavigate"),     () => OnMenuCopyToNewPage(true),  PopupMenuItemType.Normal));
            copyMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.existingPage"),           () => OnMenuCopyToExistingPage(false), PopupMenuItemType.Normal));
            copyMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.existingPageAndNavigate"),() => OnMenuCopyToExistingPage(true),  PopupMenuItemType.Normal));
            menu.Items.Add(copyMenu);

            if (CanDeleteSelections())
            {
                var moveMenu = new PopupMenuItem(T("activities.contextMenu.moveTo"), PopupMenuItemType.SubMenu);
                moveMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.newPage"),                () => OnMenuMoveToNewPage(false), PopupMenuItemType.Normal));
                moveMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.newPageAndNavigate"),     () => OnMenuMoveToNewPage(true),  PopupMenuItemType.Normal));
                moveMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.existingPage"),           () => OnMenuMoveToExistingPage(false), PopupMenuItemType.Normal));
                moveMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.existingPageAndNavigate"),() => OnMenuMoveToExistingPage(true),  PopupMenuItemType.Normal));
                menu.Items.Add(moveMenu);
            }

            menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            n_normal = 0;
        }

        if (n == 1)
        {
            var parent = _selectionList[0].Atom.Parent;
            if (parent != null)
            {
                if (parent.IsAutoArrange() || parent.LayoutType == AtomLayoutType.Grid)
                {
                    if (!p2)
                    {
                        menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
                    }

                    menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.fillParent"), OnMenuFill, PopupMenuItemType.Normal));
                    n_normal = 1;
                }
            }
        }

        if (n_normal != 0)
        {
            menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
            n_normal = 0;
        }

        if (n > 0)
        {
            if (n > 1)
            {
                if (RepositionOp.CanAlphabetize(SelectionList, false))
                {
                    menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.alphabetize"), OnAlphabetizePos, PopupMenuItemType.Normal));
                    n_normal = 1;
                }

                if (n == 2)
                {
                    if (RepositionOp.CanSwap(SelectionList, false))
                    {
                        menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.swap"), OnSwapPos, PopupMenuItemType.Normal));
                        n_normal = 1;
                    }
                }

                if (n > 1)
                {
                    if (RepositionOp.CanShuffle(SelectionList, false))
                    {
                        menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.shuffle"), OnShufflePos, PopupMenuItemType.Normal));
                        n_normal = 1;
                    }
                }

                if (n_normal != 0 && !p1)
                {
                    if (n_resizable > 0 || n_unselectable > 0)
                    {
                        menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
                        n_normal = 0;
                    }
                }
            }

            if (!p1 && n_unselectable > 0)
            {
                var bringMenu = new PopupMenuItem(T("activities.contextMenu.bringToFront"), OnBringToFront, PopupMenuItemType.Normal);
                bringMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.bringToFront"), OnBringToFront, PopupMenuItemType.Normal));
                bringMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.bringForward"), OnBringForward, PopupMenuItemType.Normal));
                menu.Items.Add(bringMenu);

                var sendMenu = new PopupMenuItem(T("activities.contextMenu.sendToBack"), OnSendToBack, PopupMenuItemType.Normal);
                sendMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.sendToBack"), OnSendToBack, PopupMenuItemType.Normal));
                sendMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.sendBackward"), OnSendBackward, PopupMenuItemType.Normal));
                menu.Items.Add(sendMenu);
            }

            if (n_locked > 0)
            {
                if (n_unlocked > 0)
                {
                    menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.lockAll"), OnLock, PopupMenuItemType.Normal));
                    menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.unlockAll"), OnUnlock, PopupMenuItemType.Normal));
                }
                else
                {
                    menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.unlock"), OnUnlock, PopupMenuItemType.Normal));
                }
            }
            else if (n_unlocked > 0)
            {
                menu.Items.Add(new PopupMenuItem(T("activities.contextMenu.lock"), OnLock, PopupMenuItemType.Normal));
            }

            if (!p1 && n_resizable > 0)
            {
                menu.Items.Add(new PopupMenuItem(PopupMenuItemType.Separator));
                // The shortcut labels read Ctrl on Windows and Command elsewhere.
                var isWindows = OperatingSystem.IsWindows();

                var alignMenu = new PopupMenuItem(T("activities.contextMenu.align"), PopupMenuItemType.SubMenu);
                if (n == 1)
                {
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.left"), OnLeftAlign, isWindows ? "Ctrl + Shift + Left" : "Command + Shift + Left", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.right"), OnRightAlign, isWindows ? "Ctrl + Shift + Right" : "Command + Shift + Right", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.top"), OnTopAlign, isWindows ? "Ctrl + Shift + Up" : "Command + Shift + Up", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.bottom"), OnBottomAlign, isWindows ? "Ctrl + Shift + Down" : "Command + Shift + Down", PopupMenuItemType.Normal));
                }
                else
                {
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.lefts"), OnLeftAlign, isWindows ? "Ctrl + Shift + Left" : "Command + Shift + Left", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.rights"), OnRightAlign, isWindows ? "Ctrl + Shift + Right" : "Command + Shift + Right", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.tops"), OnTopAlign, isWindows ? "Ctrl + Shift + Up" : "Command + Shift + Up", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.bottoms"), OnBottomAlign, isWindows ? "Ctrl + Shift + Down" : "Command + Shift + Down", PopupMenuItemType.Normal));
                }

                if (n == 1)
                {
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.horizontalCenter"), OnHCenterAlign, isWindows ? "Ctrl + Shift + C" : "Command + Shift + C", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.verticalCenter"), OnVCenterAlign, isWindows ? "Ctrl + Shift + M" : "Command + Shift + M", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.center"), OnCenterAlign, isWindows ? "Ctrl + Shift + E" : "Command + Shift + E", PopupMenuItemType.Normal));
                }
                else
                {
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.horizontalCenters"), OnHCenterAlign, isWindows ? "Ctrl + Shift + C" : "Command + Shift + C", PopupMenuItemType.Normal));
                    alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.verticalCenters"), OnVCenterAlign, isWindows ? "Ctrl + Shift + M" : "Command + Shift + M", PopupMenuItemType.Normal));
                }

                alignMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.toGrid"), OnGridAlign, isWindows ? "Ctrl + Shift + G" : "Command + Shift + G", PopupMenuItemType.Normal));
                menu.Items.Add(alignMenu);

                var centerMenu = new PopupMenuItem(T("activities.contextMenu.center"), PopupMenuItemType.SubMenu);
                centerMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.horizontal"), OnHCenterPos, PopupMenuItemType.Normal));
                centerMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.vertical"), OnVCenterPos, PopupMenuItemType.Normal));
                centerMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.both"), OnCenterPos, PopupMenuItemType.Normal));
                menu.Items.Add(centerMenu);

                var sizeMenu = new PopupMenuItem(T("activities.contextMenu.size"), PopupMenuItemType.SubMenu);
                if (n == 1)
                {
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.fullWidth"), OnWidthPos, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.fullHeight"), OnHeightPos, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.fullSize"), OnSizePos, PopupMenuItemType.Normal));
                }
                else
                {
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.sameWidth"), OnWidthPos, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.sameHeight"), OnHeightPos, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.sameSize"), OnSizePos, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.fillInParent"), OnSizeFill, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.gridify"), OnSizeGridify, PopupMenuItemType.Normal));
                    sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.gridifyInParent"), OnSizeGridifyInParent, PopupMenuItemType.Normal));
                }

                sizeMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.toGrid"), OnGridAlignSize, PopupMenuItemType.Normal));
                menu.Items.Add(sizeMenu);

                // Spacing needs at least three resizable atoms, so there are at least two gaps to
                // compare.
                if (n_resizable > 2)
                {
                    var spacingMenu = new PopupMenuItem(T("activities.contextMenu.spacing"), PopupMenuItemType.SubMenu);
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.makeHorizontalSpacingEven"), OnSpaceHorizontalSame, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.increaseHorizontalSpacing"), OnSpaceHorizontalInc, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.decreaseHorizontalSpacing"), OnSpaceHorizontalDec, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.removeHorizontalSpacing"), OnSpaceHorizontalRemove, PopupMenuItemType.Normal));

                    spacingMenu.Children.Add(new PopupMenuItem(PopupMenuItemType.Separator));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.makeVerticalSpacingEven"), OnSpaceVerticalSame, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.increaseVerticalSpacing"), OnSpaceVerticalInc, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.decreaseVerticalSpacing"), OnSpaceVerticalDec, PopupMenuItemType.Normal));
                    spacingMenu.Children.Add(new PopupMenuItem(T("activities.contextMenu.removeVerticalSpacing"), OnSpaceVerticalRemove, PopupMenuItemType.Normal));

                    menu.Items.Add(spacingMenu);
                }
            }
        }
    }

    private bool CanDeleteSelections()
    {
        for (var i = 0; i < _selectionList.Count; i++)
        {
            if (_selectionList[i].Atom.HasCapability(Capability.UNDELETABLE))
            {
                return false;
            }
        }

        return true;
    }

    private bool CanHaveContents()
    {
        for (var i = 0; i < _selectionList.Count; i++)
        {
            if (_selectionList[i].Atom.IsContainer)
            {
                return true;
            }
        }

        return false;
    }

    private bool CanSelectParent()
    {
        // Select parent requires that every selected atom shares one parent and that none is a
        // page.
        if (_selectionList.Count == 0)
        {
            return false;
        }

        Atom.Atom? parent = null;
        for (var i = 0; i < _selectionList.Count; i++)
        {
            var atom = _selectionList[i].Atom;
            if (atom is Page)
            {
                return false;
            }
            if (parent == null)
            {
                parent = atom.Parent;
                if (parent == null)
                {
                    return false;
                }
            }
            else if (parent != atom.Parent)
            {
                return false;
            }
        }

        return true;
    }

    private void SpawnNewOp(Op op)
    {
        // The running op is cancelled before the command runs, so a drag or an edit cannot act on
        // the state the command leaves behind.
        CancelCurOp(OpCancelReason.NewOpSpawned);
        HandleOpResult(OpResult.NewOp, op);
    }

    // Cmd to select the contents within the selected containers (e.g. tables, panels)
    private void OnSelectContents()
    {
        SpawnNewOp(new SelectContentsOp(this));
    }

    // Cmd to select the parent of the selected atom(s)
    private void OnSelectParent()
    {
        SpawnNewOp(new SelectParentOp(this));
    }

    // Cmd to open the Edit Actions dialog
    private void OnEditActions()
    {
        EditActionsSelected?.Invoke();
    }

    // Cmd to create a new Gadget instance for each Atom selected
    private void OnNewGadget()
    {
        foreach (var selection in _selectionList)
        {
            if (selection.Atom != null)
                _appUi.TryCreateGadget(selection.Atom);
        }
    }

    // Cmd to clear the contents of selected containers (e.g. tables, panels)
    private void OnClearContents()
    {
        SpawnNewOp(new ClearContentsOp(this));
    }

    // Cmd to delete selected atoms
    private void OnDelete()
    {
        SpawnNewOp(new DeleteOp(this));
    }

    // Cmd to undo the last action
    private void OnMenuUndo()
    {
        SpawnNewOp(new UndoOp(this));
    }

    // Cmd to redo the last undone action
    private void OnMenuRedo()
    {
        SpawnNewOp(new RedoOp(this));
    }

    // Cmd to cut the selected atom(s) to the clipboard
    private void OnMenuCut()
    {
        SpawnNewOp(new CutOp(this));
    }

    // Cmd to copy the selected atom(s) to the clipboard
    private void OnMenuCopy()
    {
        SpawnNewOp(new CopyOp(this));
    }

    // Cmd to paste from the clipboard
    private void OnMenuPaste(Point menuPoint)
    {
        SpawnNewOp(new PasteOp(this, menuPoint));
    }

    // Cmd to copy the selected atom's style settings to the clipboard
    private void OnMenuCopyStyle()
    {
        SpawnNewOp(new CopyStyleOp(this));
    }

    // Cmd to paste from the clipboard to the selected atom(s)
    private void OnMenuPasteStyle()
    {
        SpawnNewOp(new PasteStyleOp(this));
    }

    private void OnMenuCopyToNewPage(bool navigate)
    {
        SpawnNewOp(new CopyToNewPageOp(this, navigate));
    }

    private void OnMenuMoveToNewPage(bool navigate)
    {
        SpawnNewOp(new MoveToNewPageOp(this, navigate));
    }

    private async void OnMenuCopyToExistingPage(bool navigate)
    {
        if (!ClipboardCanCopySelections())
            return;

        // A page id of -1 is passed when no page is current. The command stops if the query is
        // cancelled or returns a negative id.
        var currentPageId = _owner.MainWindow.CurrentPage?.PageId ?? -1;
        var query = await _appUi.QueryPage(currentPageId);
        if (query == null || query.Result != QueryResult.OK || query.PageId < 0)
            return;

        SpawnNewOp(new CopyToExistingPageOp(this, query.PageId, navigate));
    }

    private async void OnMenuMoveToExistingPage(bool navigate)
    {
        if (!ClipboardCanCopySelections() || !CanDeleteSelections())
            return;

        var currentPageId = _owner.MainWindow.CurrentPage?.PageId ?? -1;
        var query = await _appUi.QueryPage(currentPageId);
        if (query == null || query.Result != QueryResult.OK || query.PageId < 0)
            return;

        SpawnNewOp(new MoveToExistingPageOp(this, query.PageId, navigate));
    }

    // Cmd to lock the selected atom(s)
    private void OnLock()
    {
        SpawnNewOp(new LockOp(this));

        // The notification is sent again after the lock op, because locking changes what the
        // selection shows without changing which atoms are selected.
        SelectionListChanged?.Invoke(GetSelectionListUniqueIds());
        AtomCommander?.SendCommandAsync(new SetSelectedAtomsCommand(_selectionList));        
    }

    // Cmd to unlock the selected atom(s)
    private void OnUnlock()
    {
        SpawnNewOp(new UnlockOp(this));

        SelectionListChanged?.Invoke(GetSelectionListUniqueIds());
        AtomCommander?.SendCommandAsync(new SetSelectedAtomsCommand(_selectionList));        
    }

    // Cmd to fill the selected atom(s) to their parent's client size
    private void OnMenuFill()
    {
        SpawnNewOp(new FillOp(this));
    }

    // Cmd to align the lefts together
    private void OnLeftAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Left));
    }

    // Cmd to align the rights together
    private void OnRightAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Right));
    }

    // Cmd to align the horizontal centers together
    private void OnHCenterAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.HCenter));
    }

    // Cmd to align the tops together
    private void OnTopAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Top));
    }

    // Cmd to align the bottoms together
    private void OnBottomAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Bottom));
    }

    // Cmd to align the showing corners together
    private void OnGridAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Grid));
    }

    // Cmd to align the showing corners together and resize atom to fit grid perfectly
    private void OnGridAlignSize()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.GridSize));
    }

    // Cmd to align the vertical centers together
    private void OnVCenterAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.VCenter));
    }

    // Cmd to align the centers together
    private void OnCenterAlign()
    {
        SpawnNewOp(new AlignmentOp(this, AlignmentType.Center));
    }

    // Cmd to move the atom to the top of the z-order
    private void OnBringToFront()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.BringToFront));
    }

    // Cmd to move the atom up one in the z-order
    private void OnBringForward()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.BringForward));
    }

    // Cmd to move the atom to the bottom of the z-order
    private void OnSendToBack()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.SendToBack));
    }

    // Cmd to move the atom down one in the z-order
    private void OnSendBackward()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.SendBackward));
    }

    // Cmd to make the atoms' widths equal (to the first selected)
    private void OnWidthPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.Width));
    }

    // Cmd to make the atoms' heights equal (to the first selected)
    private void OnHeightPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.Height));
    }

    // Cmd to make the atoms' sizes equal (to the first selected)
    private void OnSizePos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.Size));
    }

    // Cmd to make the atoms fill their parent
    private void OnSizeFill()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.FillInParent));
    }

    // Cmd to gridify the sizes of the selected atom(s)
    private void OnSizeGridify()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.Gridify));
    }

    // Cmd to gridify the sizes of the selected atom(s)
    // with the size determined by the parent atom
    private void OnSizeGridifyInParent()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.GridifyInParent));
    }

    // Cmd to center atoms horizontally with respect to each other
    private void OnHCenterPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.HCenter));
    }

    // Cmd to center atoms vertically with respect to each other
    private void OnVCenterPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.VCenter));
    }

    // Cmd to center atoms both horizontally & vertically
    // with respect to each other
    private void OnCenterPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.Center));
    }

    // Cmd to swap the positions of two atoms
    private void OnSwapPos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.SwapPositions));
    }

    // Cmd to alphabetize the positions of the currently selected atoms.
    private void OnAlphabetizePos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.AlphabetizePositions));
    }

    // Cmd to swap the positions of the currently selected atoms to new, random positions
    private void OnShufflePos()
    {
        SpawnNewOp(new RepositionOp(this, RepositionType.ShufflePositions));
    }

    // Cmd to start or stop making horizontal spacing between the selected atoms even
    private void OnSpaceHorizontalSame()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.HorzSame));
    }

    // Cmd to increase the horizontal spacing between the selected atoms
    private void OnSpaceHorizontalInc()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.HorzInc));
    }

    // Cmd to decrease the horizontal spacing between the selected atoms
    private void OnSpaceHorizontalDec()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.HorzDec));
    }

    // Cmd to remove the horizontal spacing between the selected atoms
    private void OnSpaceHorizontalRemove()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.HorzRemove));
    }

    // Cmd to start or stop making vertical spacing between the selected atoms even
    private void OnSpaceVerticalSame()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.VertSame));
    }

    // Cmd to increase the vertical spacing between the selected atoms
    private void OnSpaceVerticalInc()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.VertInc));
    }

    // Cmd to decrease the vertical spacing between the selected atoms
    private void OnSpaceVerticalDec()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.VertDec));
    }

    // Cmd to remove the vertical spacing between the selected atoms
    private void OnSpaceVerticalRemove()
    {
        SpawnNewOp(new SpacingOp(this, SpacingType.VertRemove));
    }

    // Cmd to select the selector tool
    private void OnMenuSelectorTool()
    {
        CurrentTool = DesignToolType.Selector;
    }

    // Cmd to select the dynamic selector tool
    private void OnMenuDynamicSelectorTool()
    {
        CurrentTool = DesignToolType.DynamicSelector;
    }

    // Cmd to select the spray tool
    private void OnMenuSprayTool()
    {
        CurrentTool = DesignToolType.RectArray;
    }

    // Cmd to select the circular spray tool
    private void OnMenuCircSprayTool()
    {
        CurrentTool = DesignToolType.CircArray;
    }

    // Cmd to select the scan order tool
    private void OnMenuScanOrderTool()
    {
        CurrentTool = DesignToolType.ScanOrder;
    }

    // Cmd to select the pan tool
    private void OnMenuPanTool()
    {
        CurrentTool = DesignToolType.Pan;
    }

    // Cmd to select the zoom tool
    private void OnMenuZoomTool()
    {
        CurrentTool = DesignToolType.Zoom;
    }

    // Cmd to zoom in by one step
    public void OnMenuZoomIn()
    {
        if (_owner.MainWindow.CurrentPage != null)
        {
            Zoom(_owner.MainWindow.CurrentPage.Scale.X + SCALE_INC);
        }
    }

    // Cmd to zoom out by one step
    public void OnMenuZoomOut()
    {
        if (_owner.MainWindow.CurrentPage != null)
        {
            Zoom(_owner.MainWindow.CurrentPage.Scale.X - SCALE_INC);
        }
    }

    // set scale to a given value
    public void Zoom(float newZoom)
    {
        // The zoom is clamped to 0.25 to 6.0. For example, zooming in at 6.0 asks for 6.25 and
        // stays at 6.0.
        if (newZoom < MIN_ZOOM)
        {
            newZoom = MIN_ZOOM;
        }
        if (newZoom > MAX_ZOOM)
        {
            newZoom = MAX_ZOOM;
        }
        _owner.MainWindow.ScaleCurrentPage(new PointF(newZoom, newZoom));
        OnPageCurrentZoomChanged();
    }

    private void OnPageCurrentZoomChanged()
    {
        if (_owner.MainWindow.CurrentPage != null)
        {
            CurrentZoomChanged?.Invoke(_owner.MainWindow.CurrentPage.Scale.X);
            // The zoom is stored only for pages that already have state from OnPostPageChanged.
            if (_designPageState.TryGetValue(_owner.MainWindow.CurrentPage.PageId, out var pageState))
            {
                // A fitted page stores null rather than its scale, so returning to it fits the
                // screen again instead of reusing a scale that depended on the window size.
                pageState.Zoom = _owner.MainWindow.IsFitPage() ? null : _owner.MainWindow.CurrentPage.Scale.X;
            }
        }
    }

    // Cmd to set the zoom to True Size
    private void OnMenuActualSize()
    {
        _owner.MainWindow.ScaleCurrentPage(new PointF(1, 1));
    }

    // Cmd to set the zoom to Quick Fit
    private void OnMenuFitScreen()
    {
        _owner.MainWindow.FitCurrentPage();
    }

    // snaps a point to grid (converts from screen to page coords in case the zoom or translate doesn't exactly match the grid size)
    // delegation would also be OK for this method, but not for the other overloads since there are differing point/rp signatures
    public void SnapToGrid(ref Point point)
    {
        if (DesignMngr.GridSnap)
        {
            DesignSnap.SnapToGrid(ref point, DesignMngr.GridSize, DesignSnapType.Nearest);
        }
    }

    public void SnapToGrid(ref Point point, DesignSnapType type)
    {
        if (DesignMngr.GridSnap)
        {
            DesignSnap.SnapToGrid(ref point, DesignMngr.GridSize, type);
        }
    }

    public void SnapToGrid(ref Rectangle rect)
    {
        if (DesignMngr.GridSnap)
        {
            DesignSnap.SnapToGrid(ref rect, DesignMngr.GridSize, DesignSnapType.Nearest);
        }
    }

    public void SnapAndSizeToGrid(ref Rectangle rect)
    {
        if (DesignMngr.GridSnap)
        {
            DesignSnap.SnapAndSizeToGrid(ref rect, DesignMngr.GridSize);
        }
    }

    public void ExpandToGrid(ref Rectangle rect)
    {
        if (DesignMngr.GridSnap)
        {
            DesignSnap.ExpandToGrid(ref rect, DesignMngr.GridSize);
        }
    }

    public void ScalePageToScreen(ref PointF pt)
    {
        var cloned = Owner.MainWindow.CurrentPage.ScreenMatrix.Clone();
        // Translation is removed, so only scale and rotation are applied. This is right for
        // offsets and sizes, not for positions.
        cloned.ResetTranslation();
        cloned.TransformPoint(ref pt);
    }

    public void ScaleScreenToPage(ref PointF pt)
    {
        var cloned = Owner.MainWindow.CurrentPage.ScreenMatrix.Clone();
        cloned.ResetTranslation();
        cloned.Invert();
        cloned.TransformPoint(ref pt);
    }

    // snaps a point to grid based on top left corner of an object being dragged
    public void SnapMoveToGrid(ref PointF point, MoveItem moveItem)
    {
        if (DesignMngr.GridSnap)
        {
            // The snap is applied to the object's top-left corner, not the pointer, and the grab
            // offset is added back afterwards. For example, a point of 53 with an offset of 7 on a
            // grid of 10 gives 46, which snaps to 50, so the result is 57.
            var dragOffset = moveItem.DragOffset;
            ScaleScreenToPage(ref dragOffset);
            var point2 = Point.Round(new PointF(point.X - dragOffset.X, point.Y - dragOffset.Y));
            DesignSnap.SnapToGrid(ref point2, DesignMngr.GridSize, DesignSnapType.Nearest);
            point.X = point2.X + dragOffset.X;
            point.Y = point2.Y + dragOffset.Y;
        }
    }

    // gets a list of selected atoms as array of uniqueIds strings
    private string[] GetSelectionListUniqueIds()
    {
        return this._selectionList.Select(i => i.Atom.UniqueId).ToArray();
    }

    // Helper for translation
    private string T(string translationKey)
    {
        return TranslationService.Translate((TranslatableString) translationKey);
    }

    private void SetQaTools(PopupMenu menu)
    {
        var qaMenu = new PopupMenuItem("QA", PopupMenuItemType.SubMenu);
        qaMenu.Children.Add(new PopupMenuItem(PopupMenuItemType.Separator));
        qaMenu.Children.Add(new PopupMenuItem("Full size", () => this.Zoom(1.0f), PopupMenuItemType.Normal));
        qaMenu.Children.Add(new PopupMenuItem("Half size", () => this.Zoom(0.5f), PopupMenuItemType.Normal));
        qaMenu.Children.Add(new PopupMenuItem("2/3 size", () => this.Zoom(0.666667f), PopupMenuItemType.Normal));
        qaMenu.Children.Add(new PopupMenuItem("Fit to screen", () => this.OnMenuFitScreen(), PopupMenuItemType.Normal));
        menu.Items.Add(qaMenu);
    }

#endregion
}
