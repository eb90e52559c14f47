/*
 * Implements the application-UI contract by turning most calls into events, handing picker dialogs
 * to injected services, and keeping a fixed table of application strings. Construction fills the
 * fixed string slots. Services arrive later through the registration interface, and injecting the
 * path configuration fills the path-based slots. Page, exit, drag and dialog calls raise the
 * matching events. QuerySymbol, QueryPage and QueryFile wrap the injected query services between
 * OnDialogOpened true and false. The query methods need their services injected first, and so does
 * CheckFileVersion when it has to ask the user, because those fields start null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasUI;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using MessageBox = AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox;

namespace PelteMex.Rubicon.AppManager
{
    public class AppManagerUI : IAppManagerUI, AppManagerUI.IAppManagerUiRegistration
    {
        /// <summary>
        /// Injects the dependencies of AppManagerUI which may not be registered in the dependency injection container
        /// during initial creation.  The additional dependecies are dependent on more dependencies, but may still
        /// be called from within AppMngr to finish its initial setup.
        /// </summary>
        internal interface IAppManagerUiRegistration
        {
            IAppManagerUiRegistration InjectServices(IMessageBoxService messageBoxService);
            IAppManagerUiRegistration InjectServices(IPathConfig pathConfig);
            IAppManagerUiRegistration InjectServices(IQuerySymbolService querySymbolService);
            IAppManagerUiRegistration InjectServices(IQueryPageService queryPageService);
            IAppManagerUiRegistration InjectServices(IQueryFileService queryFileService);
        }

        /// <summary>
        /// Null until injected. CheckFileVersion uses it only when the project's content version
        /// compares as newer.
        /// </summary>
        private IMessageBoxService _messageBoxService;
        /// <summary>
        /// Null until injected. BuildDynamicStrings does nothing while it is null.
        /// </summary>
        private IPathConfig _pathConfig;

        /// <summary>
        /// Each query service is null until injected and is awaited by its matching Query method.
        /// </summary>
        private IQuerySymbolService _querySymbolService;
        private IQueryPageService _queryPageService;
        private IQueryFileService _queryFileService;

        public AppManagerUI()
        {
            // No path configuration exists yet, so only the fixed slots are filled. The path slots
            // wait for InjectServices(IPathConfig).
            BuildAppStrings();
        }

        public event Action OnPageUpdated;
        public event Action OnTryExitRun;
        public event Action<bool> OnExitApp;
        /// <summary>
        /// Raised with true when a query dialog starts and with false when it ends, including when
        /// the query throws.
        /// </summary>
        public event Action<bool> OnDialogOpened;
        /// <summary>
        /// Passes DragDrop's isPending flag through unchanged.
        /// </summary>
        public event Action<bool> OnDragDrop;

        /// <summary>
        /// These are explicit implementations, so the setters can be reached only through an
        /// IAppManagerUiRegistration reference. Each returns this so the calls can be chained in
        /// any order.
        /// </summary>
        IAppManagerUiRegistration IAppManagerUiRegistration.InjectServices(IMessageBoxService messageBoxService)
        {
            _messageBoxService = messageBoxService;
            return this;
        }

        IAppManagerUiRegistration IAppManagerUiRegistration.InjectServices(IPathConfig pathConfig)
        {
            _pathConfig = pathConfig;
            // Refills the path slots of AppStrings from the new configuration. Injecting null
            // leaves the earlier path values in place, because BuildDynamicStrings returns early.
            BuildDynamicStrings();
            return this;
        }

        IAppManagerUiRegistration IAppManagerUiRegistration.InjectServices(IQuerySymbolService querySymbolService)
        {
            _querySymbolService = querySymbolService;
            return this;
        }

        IAppManagerUiRegistration IAppManagerUiRegistration.InjectServices(IQueryPageService queryPageService)
        {
            _queryPageService = queryPageService;
            return this;
        }

        IAppManagerUiRegistration IAppManagerUiRegistration.InjectServices(IQueryFileService queryFileService)
        {
            _queryFileService = queryFileService;
            return this;
        }

        /// <summary>
        /// Created on the first use-mode dialog request and reused afterwards. The default Lazy
        /// constructor makes that creation thread-safe.
        /// </summary>
        readonly Lazy<ISystemDialogFactory> _playModeDialogFactory = new Lazy<ISystemDialogFactory>(
            () =>
            {
                return new SystemDialogFactory();
            });
        /// <summary>
        /// Fixed table of 39 slots read by position. Any slot not assigned by
        /// BuildApplicationStrings or BuildDynamicStrings stays null.
        /// </summary>
        public string[] AppStrings { get;  } = new string[39];
        public List<IMainWindowHost> OpenWindows { get;  } = new List<IMainWindowHost>();

        public IMainWindowHost CurrentWindow { get; set; }

        private void BuildAppStrings()
        {
            BuildApplicationStrings();
            BuildDynamicStrings();
        }

        public QueryResult QuerySavePage(Page page, bool allowCancel)
        {
            // Answers Yes without prompting, whatever the page or allowCancel.
            return QueryResult.Yes;
        }

        public QueryResult QueryPageName(Page page, bool saveAs, SavePageData data)
        {
            // Answers No without prompting.
            return QueryResult.No;
        }

        public void PageAdded(Page page, int projectID)
        {
            throw new NotImplementedException();
        }

        public void PageUpdated(Page page)
        {
            OnPageUpdated?.Invoke();
        }

        /// <summary>
        /// Both PageUpdated overloads raise the same parameterless event, so the page, the id and
        /// the reload flag never reach subscribers.
        /// </summary>
        public void PageUpdated(int pageId, bool reloadPage)
        {
            OnPageUpdated?.Invoke();
        }

        public void TryExitRun()
        {
            OnTryExitRun?.Invoke();
        }

        public void ExitApp(bool alwaysExit)
        {
            // Forwards alwaysExit unchanged. Nothing happens when there are no subscribers.
            OnExitApp?.Invoke(alwaysExit);
        }

        public void DragDrop(bool isPending)
        {
            OnDragDrop?.Invoke(isPending);
        }

        public void OnEditStatusChanged(MainWindow mainWindow, bool bStatus)
        {
        }

        public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog
        {
            // Only use mode asks the lazy factory. A null result from it falls through to the
            // notice and exception below.
            if (mainWindow.Mode == ApplicationMode.Use)
            {
                T dlg = _playModeDialogFactory.Value.GetSystemDialog<T>(mainWindow, true);
                if (dlg != null)
                {
                    return dlg;
                }
            }

            // Every path that reaches this line shows a notice and then throws, so the method
            // never returns null. Use mode shows the notice through AtomMessageBox on the window;
            // other modes use the message box.
            string msg = "GetSystemDialog not implemented, cannot show " + typeof(T).Name;
            if (mainWindow.Mode == ApplicationMode.Use)
            {
                AtomMessageBox.Show(mainWindow, msg, "Close");
            }
            else
            {
                MessageBox.Show(msg, "Not Implemented", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Returns false only when the project's content version compares above this assembly's
        /// major.minor and the user answers No. Equal or older versions return true without
        /// prompting.
        /// </summary>
        public virtual bool CheckFileVersion(ProjectSys.MpsManager _mpsProject)
        {
            // report version mismatch
            var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            string expectedVersionString = string.Format("{0}.{1}", assemblyVersion.Major, assemblyVersion.Minor);
            // Example: assembly 4.2 gives "4.2". A content version of "4.3" compares greater, so
            // compareValue is negative and the user is asked.
            int compareValue = expectedVersionString.CompareTo(_mpsProject.GetContentVersion());

            if (compareValue < 0)
            {
                if(_messageBoxService.Show(string.Format("The project you selected was created with a newer version of the software ({0}). The activity may not function as intended.\n" +
                    "Do you want to open this project?", _mpsProject.GetContentVersion()), "Version Mismatch", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogReturn.No)
                {
                    return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Fills the fixed slots of AppStrings, which do not depend on any injected service, by
        /// index.
        /// </summary>
        private void BuildApplicationStrings()
        {
            AppStrings[38] = "Boardmaker Studio";
            AppStrings[0] = "Tobii Peltemex";
            AppStrings[1] = "Boardmaker Studio";
            AppStrings[2] = "Boardmaker Studio";
            AppStrings[4] = "Boardmaker Connect";
            AppStrings[25] = "https://support.example/knowledge-base/studio-software";
            AppStrings[6] = "BoardmakerStudioConnect";
            AppStrings[7] = "BoardmakerStudioConnect.exe";

            AppStrings[12] = "RecentProjectTemplates";
            AppStrings[13] = "RecentPageTemplates";
            AppStrings[14] = "RecentProjects";

            AppStrings[3] = "Boardmaker Studio Shared";
            AppStrings[27] = "Copyright © 2018 Tobii Peltemex.  All rights reserved.";
            // Built from the working directory at construction time, so a later change of
            // directory does not update it.
            AppStrings[28] = "file://" + Path.Combine(Environment.CurrentDirectory, "BMS.chm");
            AppStrings[29] = "BoardmakerStudio_SoftwareGuide.pdf";
        }

        /// <summary>
        /// Returns early while no path configuration has been injected, which is always the case
        /// during construction.
        /// </summary>
        private void BuildDynamicStrings()
        {
            if (_pathConfig == null)
                return;

            AppStrings[15] = _pathConfig.UserDataPath;
            AppStrings[16] = _pathConfig.UserProjectsPath;
            AppStrings[17] = _pathConfig.UserGadgetsPath;
            AppStrings[22] = _pathConfig.UserRecordingsPath;
            AppStrings[24] = _pathConfig.UserTextFilesPath;

            AppStrings[18] = _pathConfig.SharedDataPath;
            AppStrings[19] = _pathConfig.SharedGadgetsPath;
            AppStrings[34] = _pathConfig.SharedDocsPath;
            AppStrings[26] = _pathConfig.SharedSoundsPath;
            AppStrings[32] = _pathConfig.SharedVideosPath;
        }

        public float DPI { get; }

        #region Unsupported IAppManagerUI methods

        public QueryResult QueryNewPage(NewPageData data, NewPageQueryType type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// OnDialogOpened(false) runs in finally, so subscribers see the dialog close even when the
        /// service throws or the task faults.
        /// </summary>
        public async Task<QuerySymbolResult> QuerySymbol(string symbolText, ProjectSys.MpsMediaCacheManager cacheManager)
        {
            try
            {
                OnDialogOpened?.Invoke(true);
                return await _querySymbolService.QuerySymbol(symbolText, cacheManager);
            }
            finally
            {
                OnDialogOpened?.Invoke(false);
            }
        }

        /// <summary>
        /// Uses the same open/close bracketing as QuerySymbol. excludePageId goes straight to the
        /// page service.
        /// </summary>
        public async Task<QueryPageResult> QueryPage(int excludePageId)
        {
            try
            {
                OnDialogOpened?.Invoke(true);
                return await _queryPageService.QueryPage(excludePageId);
            }
            finally
            {
                OnDialogOpened?.Invoke(false);
            }
        }

        public async Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, FileExtInfo[] filters)
        {
            try
            {
                OnDialogOpened?.Invoke(true);
                // Only FilePickerOperation.OpenDir maps to a folder picker; every other operation
                // becomes an Open dialog. Each extension is cut after its first dot: "*.png"
                // becomes "png", "*.tar.gz" becomes "tar.gz", and "png" stays as is. filters must
                // be non-null because Select is called on it.
                var options = new QueryFileServiceOptions
                {
                    DialogType = dialogType == FilePickerOperation.OpenDir 
                        ? QueryFileServiceType.SelectFolder 
                        : QueryFileServiceType.Open,
                    Title = prompt,
                    DefaultPath = defaultPath,
                    Filters = filters.Select(filter => new QueryFileServiceFilter
                    {
                        Name = filter.FriendlyName,
                        Extensions = filter.ExtensionList.Select(ex => ex.IndexOf('.') != -1 ? ex.Substring(ex.IndexOf('.') + 1) : ex).ToArray()
                    }).ToArray()
                };

                return await _queryFileService.QueryFile(options);
            }
            finally
            {
                OnDialogOpened?.Invoke(false);
            }
        }

        public void SetStatusText(string statusText, StatusTextType type)
        {
        }

        public bool EditActionScript(List<IScriptEventOwner> eventOwnerList, ScriptEvent editEvent, bool isDifScripts)
        {
            throw new NotImplementedException();
        }

        public SymbolReference EditSymbolImage(SymbolReference symRef, bool saveToProject = false)
        {
            throw new NotImplementedException();
        }

        public void TryCreateGadget(Atom.Atom atom)
        {
            throw new NotImplementedException();
        }

        public bool OpenProjectDlg(out string filename)
        {
            throw new NotImplementedException();
        }

        public void OnEnvironmentChanged(ProductType environment)
        {
            throw new NotImplementedException();
        }

        public void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode)
        {
        }

        public void OnUndoChanged(IMainWindowHost appWindow)
        {
        }

        public void OnProjectChanged()
        {
            throw new NotImplementedException();
        }

        public void OnProjectSetup()
        {
            throw new NotImplementedException();
        }

        public void ShowPageTabs(bool show)
        {
        }

        public void ShowRulers(bool show)
        {
        }

        public void OnUnitTypeChanged(UnitType newUnitType)
        {
        }

        public void OnChildTransformChanged(IMainWindowHost appWin, Atom.Atom child, AtomTransformType type)
        {
            throw new NotImplementedException();
        }

        public void OnAppWinMouseMove(MouseEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void ToggleLoginText()
        {
            throw new NotImplementedException();
        }



        #endregion
    }
}
