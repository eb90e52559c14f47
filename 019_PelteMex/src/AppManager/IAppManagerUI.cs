/*
 * Declares what the application manager needs from its user interface. The UI answers queries for
 * saving a page, naming it, creating a new page, and choosing a symbol, page or file. It edits
 * action scripts and symbol images, and it hears about page, project, mode, undo, unit and
 * transform changes. It also exposes the open windows, the current window and screen DPI. Save,
 * name and new-page queries return a QueryResult at once. Symbol, page and file queries return
 * tasks that the caller awaits.
 */
using AtlasBridge;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Interfaces;
using PelteMex.LWData;

namespace PelteMex.AppManager
{
    public interface IAppManagerUI
    {
        string[] AppStrings { get; }
        IMainWindowHost CurrentWindow { get; }
        QueryResult QuerySavePage(Page page, bool allowCancel);
        QueryResult QueryPageName(Page page, bool saveAs, SavePageData data);
        void PageAdded(Page page, int projectID);
        void PageUpdated(Page page);
        /// <summary>
        /// This overload takes only the page id. reloadPage is passed through with it, while the
        /// overload above takes the page object itself.
        /// </summary>
        void PageUpdated(int pageId, bool reloadPage);
        void TryExitRun();
        void ExitApp(bool alwaysExit);
        void DragDrop(bool isPending);
        void OnEditStatusChanged(MainWindow mainWindow, bool bStatus);
        T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
        bool CheckFileVersion(MpsManager _mpsProject);
        float DPI { get; }
        List<IMainWindowHost> OpenWindows { get; }
        Task<QuerySymbolResult> QuerySymbol(string symbolText, MpsMediaCacheManager cacheManager);
        /// <summary>
        /// The page with excludePageId is the one the query leaves out of the choice.
        /// </summary>
        Task<QueryPageResult> QueryPage(int excludePageId);
        /// <summary>
        /// The returned task resolves to a path string. filters is an array of extension
        /// descriptions, and dialogType selects the picker operation.
        /// </summary>
        Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, FileExtInfo[] filters);
        void SetStatusText(string statusText, StatusTextType type);
        QueryResult QueryNewPage(NewPageData data, NewPageQueryType type);
        bool EditActionScript(List<IScriptEventOwner> eventOwnerList, ScriptEvent editEvent, bool isDifScripts);
        /// <summary>
        /// saveToProject defaults to false. The result is a SymbolReference, which the caller uses
        /// in place of symRef.
        /// </summary>
        SymbolReference EditSymbolImage(SymbolReference symRef, bool saveToProject = false);
        void TryCreateGadget(Atom.Atom atom);
        /// <summary>
        /// Returns a bool, and gives the chosen file name back through the out parameter.
        /// </summary>
        bool OpenProjectDlg(out string filename);
        void OnEnvironmentChanged(ProductType environment);
        void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode);
        void OnUndoChanged(IMainWindowHost appWindow);
        void OnProjectChanged();
        void OnProjectSetup();
        void ShowPageTabs(bool show);
        void ShowRulers(bool show);
        void OnUnitTypeChanged(UnitType newUnitType);
        void OnChildTransformChanged(IMainWindowHost appWin, Atom.Atom child, AtomTransformType type);
        void OnAppWinMouseMove(PelteMex.AtlasCore.Base.Input.MouseEventArgs e);

        void ToggleLoginText();

        event Action OnPageUpdated;
        event Action OnTryExitRun;
        event Action<bool> OnExitApp;
        event Action<bool> OnDialogOpened;
        event Action<bool> OnDragDrop;
    }
}
