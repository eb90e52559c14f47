/*
 * Opens activity files through an MpsManager and, for each load, builds an Autofac child lifetime
 * scope that holds the project context, open-page manager, main window host and its mode handlers.
 * Editor and input interfaces are resolved from that scope and handed out to callers. LoadActivity
 * opens the file, using a temporary play copy when the activity is not editable, and then calls
 * LoadActivityFromManager. That method replaces the previous scope, creates the main window, wires
 * up input and registers the window with the app UI. Navigation, page and project edits,
 * content-type detection and property load/save all work on the loaded manager and project
 * context, so they need a successful load first. Dispose unsubscribes the app UI events, tears
 * down the window and scope, and then releases the manager and any play copy.
 */
namespace PelteMex.Rubicon.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Autofac;
    using AseAtom;
    using AseCore;
    using AtlasCore.NetStandard;
    using AtlasCore.NetStandard.RubiconRefactorInterfaces;
    using AppManager;
    using Atom;
    using DataManager;
    using Design;
    using Drawing;
    using Images;
    using Infrastructure;
    using Input;
    using Microsoft.Extensions.Logging;
    using ProjectSys;
    using Rubicon;
    using RichText;
    using AtomScripts;

    /// <summary>
    /// Holds at most one loaded activity at a time. Each load replaces the scope, the window host
    /// and the cached interfaces, while the same MpsManager instance is reused.
    /// </summary>
    [RubiconObjectProxyable]
    public sealed class ActivityManager
    {
        /// <summary>
        /// Static field, so every constructed instance overwrites the value shared by all
        /// instances.
        /// </summary>
        private static AppManager.AppMngr _appMngr;
        private readonly ActivityBrowser.IActivityTreeNodeBuilder _activityTreeNodeBuilder;
        private readonly ILifetimeScope _rootScope;
        /// <summary>
        /// Child scope of _rootScope for the loaded activity. It is null before the first load and
        /// after Dispose, and LoadActivityFromManager disposes and replaces it.
        /// </summary>
        private ILifetimeScope _currentActivityScope;
        /// <summary>
        /// Set by Dispose so that a later call returns at once.
        /// </summary>
        private bool _disposed;
        private readonly ILogger<ActivityManager> _logger;
        /// <summary>
        /// Created on the first load, then closed and reused by later loads. It is disposed and
        /// cleared when a load fails and in Dispose.
        /// </summary>
        private MpsManager _manager;
        /// <summary>
        /// Non-null only while a non-editable activity is open. The manager then points at the
        /// copy's path rather than at the source file.
        /// </summary>
        private Helpers.ActivityPlayCopy _playCopy;
        private MainWindowHost _mainWindowHost;
        /// <summary>
        /// The three objects below are created inside the scope builder in LoadActivityFromManager
        /// and registered as single instances of the current scope.
        /// </summary>
        private MpsContext _projectContext;
        private OpenPageManager _openPageManager;
        /// <summary>
        /// The interfaces below are resolved once per load and cached, so callers get the instance
        /// of the current scope until the next load or Dispose.
        /// </summary>
        private ActivityDrawingSurfaceInterface _drawingSurfaceInterface;
        private Design.DesignerInterface _designerInterface;
        private AtomScriptInterface _atomScriptInterface;
        private SymbolEditorInterface _symbolEditorInterface;
        private InputInterface _inputInterface;
        private ActivityConverterInterface _activityConverterInterface;

        public ActivityManager(AppManager.AppMngr appMngr, ActivityBrowser.IActivityTreeNodeBuilder activityTreeNodeBuilder, ILifetimeScope rootScope, ILogger<ActivityManager> logger)
        {
            _appMngr = appMngr;
            _activityTreeNodeBuilder = activityTreeNodeBuilder;
            _rootScope = rootScope;

            // These handlers are removed only in Dispose. Until then the app UI holds a reference
            // to this instance and forwards exit and drag-drop requests to it.
            _appMngr.AppUI.OnTryExitRun += AppUI_OnTryExitRun;
            _appMngr.AppUI.OnExitApp += AppUI_OnExitApp;
            _appMngr.AppUI.OnDragDrop += AppUI_OnDragDrop;
            _logger = logger;
        }

        /// <summary>
        /// Returns the path of the original activity file, also while a play copy
        /// of it is open.
        /// </summary>
        private string ActivityFilePath =>
            _playCopy != null &&
            string.Equals(_manager?.FullPath, _playCopy.CopyPath, StringComparison.OrdinalIgnoreCase)
                ? _playCopy.SourcePath
                : _manager.FullPath;

        /// <summary>
        /// Null when no window host exists yet, when its main window has not been created, or when
        /// no page is showing.
        /// </summary>
        private Page CurrentPage => _mainWindowHost?.MainWindow?.CurrentPage;

        public int GetCurrentPageId()
        {
            // Returns -1 when there is no current page, so callers can tell "no page" apart from a
            // real page id.
            return CurrentPage?.PageId ?? -1;
        }

        /// <summary>
        /// Raised from the app UI exit handlers below. ExitApp is split into two values depending
        /// on the alwaysExit flag.
        /// </summary>
        public event Action<ExitRequestType> ExitRequest;
        public event Action<bool> DragDrop;

        /// <summary>
        /// Raised after the main window reports a page change. It is subscribed only once a main
        /// window has been created by a load.
        /// </summary>
        public event Action PageChange;

        public ActivityDrawingSurfaceInterface GetDrawingSurfaceInterface()
        {
            // Returns the instance cached by the last load. It is null before any load and after
            // Dispose.
            return _drawingSurfaceInterface;
        }

        public Design.DesignerInterface GetDesignerInterface()
        {
            return _designerInterface;
        }

        public AtomScriptInterface GetAtomScriptInterface()
        {
            return _atomScriptInterface;
        }

        public ProjectVariableInterface GetProjectVariableInterface()
        {
            // Resolved from the current scope on every call rather than cached. It needs a loaded
            // activity, because the scope is null before the first load and after Dispose.
            return _currentActivityScope.Resolve<ProjectVariableInterface>();
        }

        public SymbolEditorInterface GetSymbolEditorInterface()
        {
            return _symbolEditorInterface;
        }

        public RichTextEditorInterface GetRichTextEditorInterface()
        {
            // Same as above: resolved per call from the scope of the current activity.
            return _currentActivityScope.Resolve<RichTextEditorInterface>();
        }

        public IInputInterface GetInputInterface()
        {
            return _inputInterface;
        }

        public ActivityConverterInterface GetActivityConverterInterface()
        {
            return _activityConverterInterface;
        }

        /// <summary>
        /// Opens fileName and builds the window for the given mode. On any failure the manager and
        /// play copy are released and a FileReadException wrapping the cause is thrown, so the next
        /// call starts with a fresh manager.
        /// </summary>
        public void LoadActivity(string fileName, ApplicationMode mode, bool editable = true)
        {
            var sw = Stopwatch.GetTimestamp();

            // The first load creates the manager. Later loads close the previously opened file and
            // keep the same instance.
            if (_manager == null)
            {
                _manager = new MpsManager(_logger);
            }
            else
            {
                _manager.Close();
            }

            // Removes the copy left by a previous non-editable load before a new file is opened.
            DeletePlayCopy();

            // Moves are preserved only when an editable activity is opened in Design mode.
            bool preserveMoves = editable && mode == ApplicationMode.Design;

            try
            {
                // A non-editable activity is opened through a copy in the default folder, so
                // writes made while it is open land in the copy. ActivityFilePath still reports
                // the source path.
                if (!editable)
                {
                    _playCopy = Helpers.ActivityPlayCopy.Create(fileName, Helpers.ActivityPlayCopy.DefaultFolder, _logger);
                }

                // Opens the copy's path when one was made, and fileName otherwise.
                _manager.Open(_playCopy?.CopyPath ?? fileName, FileAccess.ReadWrite, preserveMoves);
                LoadActivityFromManager(_manager, mode);
            }
            catch (Exception ex)
            {
                // Also reached when LoadActivityFromManager throws after the file was opened.
                // Clearing _manager here makes the next LoadActivity construct a new manager
                // instead of closing a disposed one.
                _manager.Dispose();
                _manager = null;
                DeletePlayCopy();

                throw new FileReadException($"Could not load activity '{fileName}'.", ex);
            }

            // The elapsed time covers only successful loads, because the catch block rethrows.
            var elapsed = Stopwatch.GetElapsedTime(sw);

            _logger.LogDebug("LoadActivity took {Elapsed:F0} ms. fileName: {FileName}, ApplicationMode: {Mode}, editable: {Editable}", elapsed.TotalMilliseconds, fileName, mode, editable);
        }

        /// <summary>
        /// Does nothing when there is no copy. Clearing the field makes ActivityFilePath fall back
        /// to the manager's own path.
        /// </summary>
        private void DeletePlayCopy()
        {
            _playCopy?.Dispose();
            _playCopy = null;
        }

        /// <summary>
        /// Public, so it can also be given a manager opened elsewhere; that manager replaces
        /// _manager. It rebuilds the whole per-activity object graph in a fixed order: new scope,
        /// cached interfaces, main window, input, then registration with the app UI.
        /// </summary>
        public void LoadActivityFromManager(MpsManager manager, ApplicationMode mode)
        {
            _logger.LogDebug("Loading activity from manager FullPath: {FullPath}, RootProjectName: {ProjectName}, ApplicationMode: {Mode}", manager.FullPath, manager.RootProject.Name, mode);
            _manager = manager;
            if (_mainWindowHost != null)
            {
                // Takes the previous host off the app UI's list of open windows before a new host
                // is created and added below.
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);
            }
            // Disposing the old scope releases its single instances, including the old project
            // context, whose OnRelease handler calls StopAll.
            _currentActivityScope?.Dispose();
            // The builder lambda runs while the scope is being built, so the project context,
            // open-page manager and window host exist before any resolve below.
            _currentActivityScope = _rootScope.BeginLifetimeScope(builder =>
            {
                _projectContext = new(_manager, _appMngr.ScriptEngine);
                _openPageManager = new(_manager);
                _mainWindowHost = new(_manager, _appMngr, _appMngr.DesignManager, _openPageManager, _rootScope.Resolve<ITranslationService>(), _rootScope.Resolve<Rubicon.IPopupMenuService>());

                // Registers each mode handler under its own concrete type, so scope services that
                // depend on a specific mode handler receive this host's instance.
                foreach (var modeHandler in _mainWindowHost.AppModeHandlers)
                {
                    builder.RegisterInstance(modeHandler.Value).AsSelf().SingleInstance();
                }

                // The manager is not disposed with the scope: it is reused by the next LoadActivity and
                // disposed by Dispose.
                builder.RegisterInstance(_manager).AsSelf().SingleInstance().ExternallyOwned();
                // When this scope is disposed, StopAll is called on the project context.
                builder.RegisterInstance(_projectContext).AsSelf().SingleInstance().OnRelease(r => r.StopAll());
                // The host is resolvable as itself, as IMainWindowHost and as MainWindowHostBase,
                // all returning the same instance.
                builder.RegisterInstance(_mainWindowHost).AsSelf().As<PelteMex.AppManager.IMainWindowHost>().As<MainWindowHostBase>().SingleInstance();
                builder.RegisterInstance(_openPageManager).AsSelf().SingleInstance();
                builder.RegisterInstance(_manager.MediaManager).AsSelf().SingleInstance();
                // Registered by type rather than as an instance, so the scope constructs it with
                // its dependencies when it is resolved below.
                builder.RegisterType<ActivityConverterInterface>();
            });

            // These resolves happen before the main window exists. The drawing surface is told
            // about the window later, through OnMainWindowCreated.
            _drawingSurfaceInterface = _currentActivityScope.Resolve<ActivityDrawingSurfaceInterface>();
            _designerInterface = _currentActivityScope.Resolve<Design.DesignerInterface>();
            _atomScriptInterface = _currentActivityScope.Resolve<AtomScriptInterface>();
            _symbolEditorInterface = _currentActivityScope.Resolve<SymbolEditorInterface>();
            _activityConverterInterface = _currentActivityScope.Resolve<ActivityConverterInterface>();

            // InputHelper is static, so whichever activity was loaded last supplies the commander
            // for the whole process.
            InputHelper.AtomCommander = _currentActivityScope.Resolve<IAtomCommander>();
            InputHelper.InputCommander = InputManagerFactory.Instance();

            // The window is created in the requested mode, using the text measurement service and
            // commander of this activity's scope.
            _mainWindowHost.CreateMainWindow(_projectContext, _currentActivityScope.Resolve<ITextMeasurementService>(), _currentActivityScope.Resolve<IAtomCommander>(), mode);

            // Both calls need a non-null MainWindow, so they must come after CreateMainWindow.
            _drawingSurfaceInterface.OnMainWindowCreated();

            OnMainWindowCreated();

            // The TypedParameter supplies this host for the constructor's MainWindowHostBase
            // parameter at resolve time.
            _inputInterface = _currentActivityScope.Resolve<InputInterface>(new TypedParameter(typeof(MainWindowHostBase), _mainWindowHost));
            // The factory is a shared instance, so input from it is routed to the interface of the
            // current activity.
            InputManagerFactory.Instance().InputInterface = _inputInterface;

            _appMngr.AppUI.CurrentWindow = _mainWindowHost;

            _mainWindowHost.MainWindow.FitCurrentPage();

            _logger.LogDebug("Opening window for {Page}", CurrentPage?.Name);

            // This host stays on the list until the next load or Dispose removes it.
            _appMngr.AppUI.OpenWindows.Add(_mainWindowHost);

            // The delegate reads _currentActivityScope when it runs rather than when it is
            // registered, so after a reload it resolves from the new scope.
            PelteMex.AppManager.ScriptAtomPrinterFactory.Register(() =>
            {
                return _currentActivityScope.Resolve<PelteMex.AppManager.IScriptAtomPrinter>();
            });
        }

        public void SuspendInput()
        {
            // Does nothing before the first load or after Dispose, because the interface is null
            // then.
            _inputInterface?.SuspendInput();
        }

        public void ResumeInput()
        {
            _inputInterface?.ResumeInput();
        }

        /// <summary>
        /// Switches the window into another mode. It cancels pending async work, shuts the current
        /// window down, changes the mode and optionally opens a page, all while drawing is
        /// suspended. Selection events are resumed only when the new mode is Design.
        /// </summary>
        public void SetApplicationMode(ApplicationMode mode, int? changeToPageId = null)
        {
            _logger.LogDebug("Setting application mode to mode: {Mode}, changeToPageId: {ChangeToPageId}", mode, changeToPageId);

            try
            {
                // TryResolve is used because a scope need not have a task tracker registered; when
                // none is found, no tasks are cancelled.
                if (_currentActivityScope.TryResolve<IAsyncTaskTracker>(out var asyncTaskTracker))
                {
                    asyncTaskTracker.CancelPendingTasks();
                }

                using (_mainWindowHost.MainWindow.DoSuspendDrawing(false))
                {
                    _designerInterface?.SuspendSelectionEvents();

                    // Flushes predictor data and shuts the window down. In Use mode this also
                    // raises the PageClose script event, which is why it happens before the mode
                    // changes.
                    ShutdownMainWindow();

                    _mainWindowHost.ChangeApplicationMode(mode);

                    // Uses OpenPageInternal directly, so the input-method reload done by OpenPage
                    // does not happen here.
                    if (changeToPageId != null)
                    {
                        OpenPageInternal((int)changeToPageId);
                    }

                    // For any mode other than Design, selection events stay suspended from the
                    // call above.
                    if (mode == ApplicationMode.Design)
                    {
                        _designerInterface?.ResumeSelectionEvents();
                    }
                }
            }
            finally
            {
                //Sometimes the activity app scripts push the drawing suspend mode, which can cause
                //graphical errors with multiple panels with things like carousel panels.
                //So make sure drawing is resumed here.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    // The loop undoes nested suspensions one at a time until none is left, whether
                    // or not the body above threw.
                    _mainWindowHost.MainWindow.ResumeDrawing(false);
                }
            }
        }

        public string GetFileName()
        {
            // Returns the source file's path even while a play copy is open.
            return ActivityFilePath;
        }

        public string GetName()
        {
            return _manager.RootProject.Name;
        }

        /// <summary>
        /// Prefers the stored property. When that property is missing or unrecognised (NotSet), it
        /// falls back to scanning pages. The detected value is not saved here; SetContentType does
        /// that.
        /// </summary>
        public ActivityContentType GetContentType()
        {
            var contentType = GetContentTypeFromProperties();
            if (contentType == ActivityContentType.NotSet)
            {
                contentType = DetectContentType();
            }

            _logger.LogDebug("ContentType: {ContentType}", contentType);
            return contentType;
        }

        private ActivityContentType GetContentTypeFromProperties()
        {
            // Looks the value up on the root project of the manager, while SetContentType writes
            // through the project context.
            return DetermineActivityContentType(_manager.RootProject.Properties[ContentPropertyList.Type.ContentType]);
        }

        /// <summary>
        /// Always scans the pages. It writes and saves the root project only when the stored value
        /// differs, so an unchanged activity is not re-saved. It is called after imports and
        /// project removal.
        /// </summary>
        public ActivityContentType SetContentType()
        {
            var contentType = DetectContentType();
            _logger.LogDebug("Setting content type {ContentType} for project {ProjectName}", contentType, _projectContext.RootProject.Name);

            if (GetContentTypeFromProperties() != contentType)
            {
                var rootProject = _projectContext.RootProject;
                rootProject.Properties[ContentPropertyList.Type.ContentType] = contentType.ToString();
                rootProject.Save();
            }

            return contentType;
        }

        /// <summary>
        /// Loads every page into a temporary Page on the main window and stops at the first one
        /// that has an interactive action script. Example: pages A (print only), B (interactive)
        /// and C give Onscreen after loading A and B. With no pages, or when every page fails to
        /// load, the result is Print.
        /// </summary>
        public ActivityContentType DetectContentType()
        {
            var isOnscreen = false;
            foreach (MpsPage page in MpsFolder.GetPages(_projectContext.RootProject))
            {
                Page temp = new(_mainWindowHost.MainWindow);
                try
                {
                    page.LoadPage(temp);
                }
                catch (Exception ex)
                {
                    // A page that fails to load is logged and treated as non-interactive, so one
                    // bad page does not abort detection.
                    _logger.LogWarning(ex, "DetectContentType: could not load page {PageId}; skipping it.", page.RecordID);
                    continue;
                }

                if (temp.HasInteractiveActionScript())
                {
                    isOnscreen = true;
                    break;
                }
            }

            var contentType = isOnscreen ? ActivityContentType.Onscreen : ActivityContentType.Print;
            _logger.LogDebug("Detected ContentType: {ContentType}", contentType);
            return contentType;
        }

        public bool Rename(string newName)
        {
            _logger.LogDebug("Renaming project {OldName} to {NewName}", _manager.RootProject.Name, newName);
            // Returns the root project's own success flag unchanged.
            return _manager.RootProject.Rename(newName);
        }

        /// <summary>
        /// Builds the browser tree of the loaded activity, optionally with thumbnails. Every error,
        /// including having no activity loaded, is logged and turned into a null return. The
        /// elapsed time is logged in both cases.
        /// </summary>
        public ActivityBrowser.ActivityTreeNode GetActivityTree(bool includeThumbnails = true)
        {
            var sw = Stopwatch.GetTimestamp();

            try
            {
                if (_projectContext == null)
                {
                    throw new InvalidOperationException("No activity loaded.");
                }

                return _activityTreeNodeBuilder.BuildTree(_projectContext.RootProject, false, includeThumbnails);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetActivityTreeNode error");
                return null;
            }
            finally
            {
                var elapsed = Stopwatch.GetElapsedTime(sw);
                _logger.LogDebug("GetActivityTreeNode took: {Total}", elapsed.TotalMilliseconds);
            }
        }

        public void NextPage()
        {
            // Does nothing when there is no current page or the current page is last in order.
            var nextPage = GetNextPage();
            if (nextPage != null)
            {
                _logger.LogDebug("NextPage {RecordId}", nextPage.RecordID);
                OpenPage(nextPage.RecordID);
            }
        }

        public bool HasNextPage()
        {
            // Runs the same lookup as NextPage, which walks the page list of the whole root
            // project on each call.
            return GetNextPage() != null;
        }

        public void PreviousPage()
        {
            var prevPage = GetPreviousPage();
            if (prevPage != null)
            {
                _logger.LogDebug("PreviousPage {RecordId}", prevPage.RecordID);
                OpenPage(prevPage.RecordID);
            }
        }

        public bool HasPreviousPage()
        {
            return GetPreviousPage() != null;
        }

        /// <summary>
        /// Creates the page through the page record service of the scope and opens it at once. It
        /// returns the new page id, or null when the service returns no page, in which case nothing
        /// is opened.
        /// </summary>
        public int? AddPage(string name, int width, int height)
        {
            _logger.LogDebug("Adding page {Name}, width: {Width}, height: {Height}", name, width, height);

            var page = _currentActivityScope.Resolve<Helpers.IPageRecordService>().AddPage(_mainWindowHost.MainWindow, name, width, height);
            if (page != null)
            {
                OpenPage(page.PageId);
            }

            return page?.PageId;
        }

        public void ClosePage()
        {
            _logger.LogDebug("Closing page");
            // Passes null to PageClose, which the main window handles itself.
            _mainWindowHost.MainWindow.PageClose(null);
        }

        public bool RemovePage(int pageId)
        {
            _logger.LogDebug("Removing page {PageId}", pageId);
            // Returns the service's result unchanged.
            return _currentActivityScope.Resolve<Helpers.IPageRecordService>().DeletePage(pageId);
        }

        public bool RenamePage(int pageId, string newName)
        {
            _logger.LogDebug("Renaming page {PageId} to {NewName}", pageId, newName);

            // Returns false when no page has this id.
            var page = _projectContext.GetPage(pageId);
            if (page == null)
            {
                return false;
            }

            return page.Rename(newName);
        }

        public bool DuplicatePage(int pageId, string name)
        {
            _logger.LogDebug("Duplicating page {PageId}, name: {Name}", pageId, name);
            // True when the service returned a page copy, false when it returned null.
            return _currentActivityScope.Resolve<Helpers.IPageRecordService>().DuplicatePage(_mainWindowHost.MainWindow, pageId, name) != null;
        }

        /// <summary>
        /// Delegates with moveDown false; SetOrderOf decides how the page is placed relative to
        /// beforePageId.
        /// </summary>
        public bool MovePageUp(int pageId, int beforePageId)
        {
            _logger.LogDebug("Moving page up {PageId}, beforePageId: {BeforePageId}", pageId, beforePageId);
            return MovePage(pageId, beforePageId, false);
        }

        /// <summary>
        /// Delegates with moveDown true relative to afterPageId.
        /// </summary>
        public bool MovePageDown(int pageId, int afterPageId)
        {
            _logger.LogDebug("Moving page down {PageId}, afterPageId: {AfterPageId}", pageId, afterPageId);
            return MovePage(pageId, afterPageId, true);
        }

        /// <summary>
        /// Returns false when either id is unknown. When the two pages are in different folders,
        /// the moving page is first moved into the target's parent, so that SetOrderOf orders two
        /// siblings of the same folder.
        /// </summary>
        private bool MovePage(int pageId, int targetPageId, bool moveDown)
        {
            _logger.LogDebug("Moving page {PageId}, targetPageId: {TargetPageId}, moveDown: {MoveDown}", pageId, targetPageId, moveDown);

            var movingPage = _projectContext.GetPage(pageId);
            var targetPage = _projectContext.GetPage(targetPageId);
            if (movingPage == null || targetPage == null)
            {
                return false;
            }

            // Uses each page's first parent only, so a page listed under several parents is
            // compared by that one parent.
            var movingPageParent = movingPage.FirstParent;
            var targetPageParent = targetPage.FirstParent;

            if (movingPageParent != targetPageParent)
            {
                movingPage.MoveTo(targetPageParent);
            }

            return targetPageParent.SetOrderOf(movingPage, targetPage, moveDown);
        }

        /// <summary>
        /// Moves the page into the folder, then orders it against the folder's first page as found
        /// after the move. It returns false when either the page or the folder id is unknown.
        /// </summary>
        public bool MovePageToFolder(int pageId, int folderId)
        {
            _logger.LogDebug("Moving page {PageId} to folder {FolderId}", pageId, folderId);

            var movingPage = _projectContext.GetPage(pageId);
            var folder = _projectContext.GetProject(folderId);
            if (movingPage == null || folder == null)
            {
                return false;
            }

            movingPage.MoveTo(folder);

            var targetPage = folder.FirstPage();

            return folder.SetOrderOf(movingPage, targetPage);
        }

        public int ImportActivity(Helpers.ActivityImportOptions options)
        {
            _logger.LogDebug("Import Activity for FromFileName: {FromFileName}, NewActivityName: {NewActivityName}, ToProjectId: {ToProjectId}", options.FromFileName, options.NewActivityName, options.ToProjectId);

            // The importer returns a page id, and that id is returned to the caller unchanged.
            var pageId = _currentActivityScope.Resolve<Helpers.IProjectImporter>().ImportActivity(options);
            // Imported pages can bring interactive scripts, so the stored content type is
            // recomputed and saved if it changed.
            SetContentType();

            return pageId;
        }

        public void RemoveProject(int projectId)
        {
            _logger.LogDebug("Removing project {ProjectId}", projectId);
            _currentActivityScope.Resolve<Helpers.IPageRecordService>().RemoveProject(projectId);
            // Removing pages can remove the only interactive ones, so the content type is
            // recomputed here as well.
            SetContentType();
        }

        public int DuplicateProject(int projectId)
        {
            _logger.LogDebug("Duplicating project {ProjectId}", projectId);
            // Returns the service's result for the duplicated project.
            return _currentActivityScope.Resolve<Helpers.IProjectRecordService>().DuplicateProject(projectId);
        }

        public bool RenameProject(int folderId, string newName)
        {
            _logger.LogDebug("Renaming project for folderId {FolderId} to {NewName}", folderId, newName);
            // Looks the folder up as a project by id and renames it through the project's own
            // Rename.
            var project = _projectContext.GetProject(folderId);
            return project.Rename(newName);
        }

        public int ImportPage(Helpers.PageImportOptions options)
        {
            _logger.LogDebug("Importing page for NewPageName: {NewPageName}, FromPageId: {FromPageId}, ToProjectId: {ToProjectId}", options.NewPageName, options.FromPageId, options.ToProjectId);

            var pageId = _currentActivityScope.Resolve<Helpers.IProjectImporter>().ImportPage(options);
            // Same content-type refresh as for ImportActivity.
            SetContentType();

            return pageId;
        }

        /// <summary>
        /// Opens a page by id with drawing suspended. It times the switch, then reloads the input
        /// method and the injected screen model items so that input matches the new page. It
        /// returns true when the page was found, even if it was already current.
        /// </summary>
        public bool OpenPage(int pageId)
        {
            try
            {
                using (_mainWindowHost.MainWindow.DoSuspendDrawing(true))
                {
                    var sw = Stopwatch.GetTimestamp();
                    var result = OpenPageInternal(pageId) != null;
                    _logger.LogDebug("OpenPage took {Total:F0} ms. PageId: {PageId}", Stopwatch.GetElapsedTime(sw).TotalMilliseconds, pageId);

                    _mainWindowHost.ReloadInputMethod();
                    InputManagerFactory.Instance().ReloadInjectedScreenModelItems();

                    return result;
                }
            }
            catch (Exception)
            {
                //Sometimes the activity app scripts push the drawing suspend mode, which can cause
                //graphical errors with multiple panels with things like carousel panels.
                //So make sure drawing is resumed here.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    _mainWindowHost.MainWindow.ResumeDrawing(true);
                }
                throw;
            }
            finally
            {
                // After a success or failure outside Use mode, a suspension that is still active
                // is only logged, not cleared.
                if (_mainWindowHost.Mode != ApplicationMode.Use)
                {
                    if (_mainWindowHost.MainWindow.IsDrawingSuspended())
                    {
                        _logger.LogWarning("Leaving ActivityManager.OpenPage() with drawing still suspended!");
                    }
                }
            }
        }

        /// <summary>
        /// Asks the open-page manager for the page. It switches the window only when the page
        /// differs from the one already showing, and in Design mode it adds the page to the
        /// selection. It returns null when the page could not be opened.
        /// </summary>
        internal Page OpenPageInternal(int pageId)
        {
            _logger.LogDebug("Opening page internal: {PageId}", pageId);

            var page = _openPageManager.OpenPage(_mainWindowHost.MainWindow, pageId);
            if (page != null && page != _mainWindowHost.MainWindow.CurrentPage)
            {
                _mainWindowHost.MainWindow.ChangePage(page, false);

                if (_mainWindowHost.CurrentModeHandler is PelteMex.AppManager.DesignMode designMode)
                {
                    designMode.SelectionAdd(page, false, true);
                }
            }

            return page;
        }

        /// <summary>
        /// Returns null with no current page. Otherwise it searches the root project's page list
        /// for the current page id.
        /// </summary>
        private MpsPage GetNextPage()
        {
            if (CurrentPage == null)
            {
                return null;
            }

            return GetNextPage(_projectContext.RootProject, CurrentPage.PageId);
        }

        private static MpsPage GetNextPage(DataFolder folder, int pageId)
        {
            if (folder == null)
            {
                return null;
            }

            // Skips pages up to the one with pageId, then steps past it. Example: order [5, 8, 3]
            // with pageId 8 gives page 3, pageId 3 gives null, and an id not in the list gives
            // null.
            return MpsFolder.GetPages(folder).SkipWhile(page => page.RecordID != pageId).Skip(1).FirstOrDefault();
        }

        /// <summary>
        /// Mirrors GetNextPage, looking backwards from the current page.
        /// </summary>
        private MpsPage GetPreviousPage()
        {
            if (CurrentPage == null)
            {
                return null;
            }

            return GetPreviousPage(_projectContext.RootProject, CurrentPage.PageId);
        }

        private static MpsPage GetPreviousPage(DataFolder folder, int pageId)
        {
            if (folder == null)
            {
                return null;
            }

            // Keeps the pages before pageId and takes the last of them. Example: order [5, 8, 3]
            // with pageId 8 gives page 5, and pageId 5 gives null.
            return MpsFolder.GetPages(folder).TakeWhile(page => page.RecordID != pageId).LastOrDefault();
        }

        public void SavePersistentState()
        {
            _logger.LogDebug("Saving persistent state");

            // Persistent variables are saved only in Use mode. In any other mode this call does
            // nothing.
            if (_mainWindowHost.Mode == ApplicationMode.Use)
            {
                _projectContext.SaveAllPersistentVariables();
            }
        }

        /// <summary>
        /// Returns a data URL with a fresh thumbnail of the page, but only when that page is open
        /// and dirty. In every other case it returns an empty string, including during an in-place
        /// edit or move in Design mode, before initialization, or on any error.
        /// </summary>
        public string PreviewThumbnailUrl(int pageId)
        {
            _logger.LogDebug("Previewing Thumbnail Url {PageId}", pageId);

            try
            {
                if (_mainWindowHost == null)
                {
                    throw new InvalidOperationException("Called PreviewThumbnailUrl on disposed/uninitialized ActivityManager.");
                }

                if (_mainWindowHost.CurrentModeHandler is PelteMex.AppManager.DesignMode designMode)
                {
                    // The exact type is compared, so only these two operations suppress the
                    // preview, not types derived from them.
                    if (designMode.CurrentUIOp?.GetType() == typeof(PelteMex.AppManager.UiEditInPlaceOp) ||
                        designMode.CurrentUIOp?.GetType() == typeof(PelteMex.AppManager.UiMoveOp))
                    {
                        return string.Empty;
                    }
                }

                // A page that is open but unchanged gets no preview, so callers keep the thumbnail
                // they already have.
                var page = _openPageManager.GetOpenPages().FirstOrDefault(p => p.IsDirty && p.PageId == pageId);
                if (page != null)
                {
                    var thumbnailer = ThumbnailGeneratorFactory.Create();
                    byte[] thumbnail = thumbnailer.GenerateThumbnail(page, true);
                    return thumbnail.ToImageDataUrl();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error generating thumbnail preview for page {PageId}", pageId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads each root-project property as a string. Dates are parsed only when non-empty, and
        /// an unparsable date becomes null. Boolean flags are true only when the text upper-cases
        /// to "TRUE", so "True" and "true" give true while "1" or "yes" give false. FileName is the
        /// source file's name even when a play copy is open.
        /// </summary>
        public ActivityProperties LoadProperties()
        {
            _logger.LogDebug("Loading properties");

            var activityProperties = new ActivityProperties
            {
                FileName = Path.GetFileName(ActivityFilePath),
                Target = _manager.RootProject.Properties[ContentPropertyList.Type.Target],
                CreatedAt = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt].Length > 0 ? TryConvertDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt]) : null,
                CreatedBy = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy],
                CreatedWith = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith],
                ModifiedAt = _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt].Length > 0 ? TryConvertDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt]) : null,
                ModifiedWith = _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith],
                Description = _manager.RootProject.Properties[ContentPropertyList.Type.Description],
                DeveloperKey = _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey],
                Tags = _manager.RootProject.Properties[ContentPropertyList.Type.Tags],
                ProjectFileType = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType],
                ProjectOpenAction = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction],
                ProjectOpenActionWhen = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen],
                ProjectOpenPage = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage],
                HelpText = _manager.RootProject.Properties[ContentPropertyList.Type.HelpText],
                ProjectOwner = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner],
                ProjectSku = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku],
                Version = _manager.RootProject.Properties[ContentPropertyList.Type.Version],
                FromVersion = _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion],
                FromFile = _manager.RootProject.Properties[ContentPropertyList.Type.FromFile],
                NonAccessible = _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible].ToUpper() == "TRUE",
                ContentVersion = _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion],
                ProductId = _manager.RootProject.Properties[ContentPropertyList.Type.ProductId],
                HasCompletion = _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion].ToUpper() == "TRUE",
                HasScore = _manager.RootProject.Properties[ContentPropertyList.Type.HasScore].ToUpper() == "TRUE",
                HasPerfEvents = _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents].ToUpper() == "TRUE",
                EmbedSymbols = _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols].ToUpper() == "TRUE",
                SmallPageThumbnails = _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails].ToUpper() == "TRUE",
                ThumbnailUrl = _manager.RootProject.LoadThumbnailRaw().ToImageDataUrl(),
                ContentType = DetermineActivityContentType(_manager.RootProject.Properties[ContentPropertyList.Type.ContentType]),
                Categories = GetCategories(_manager.RootProject.Properties[ContentPropertyList.Type.Categories]),
                HasThumbnail = _manager.RootProject.HasThumbnail()
            };

            return activityProperties;
        }

        /// <summary>
        /// String properties are written only when non-null, so a null field leaves the stored
        /// value as it is. Boolean flags are always written as "True" or "False". Everything is
        /// persisted by the single Save at the end.
        /// </summary>
        public void SaveProperties(ActivityProperties activityProperties)
        {
            _logger.LogDebug("Saving properties");

            if (activityProperties.Target != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Target] = activityProperties.Target;
            }

            if (activityProperties.CreatedAt != null)
            {
                // Writing with the invariant culture lets TryConvertDateTime parse the value back
                // with the same culture.
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt] = activityProperties.CreatedAt.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (activityProperties.CreatedBy != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy] = activityProperties.CreatedBy;
            }

            if (activityProperties.CreatedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith] = activityProperties.CreatedWith;
            }

            if (activityProperties.ModifiedAt != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt] = activityProperties.ModifiedAt.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (activityProperties.ModifiedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith] = activityProperties.ModifiedWith;
            }

            if (activityProperties.Description != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Description] = activityProperties.Description;
            }

            if (activityProperties.DeveloperKey != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey] = activityProperties.DeveloperKey;
            }

            if (activityProperties.Tags != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Tags] = activityProperties.Tags;
            }

            if (activityProperties.ProjectFileType != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType] = activityProperties.ProjectFileType;
            }

            if (activityProperties.ProjectOpenAction != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction] = activityProperties.ProjectOpenAction;
            }

            if (activityProperties.ProjectOpenActionWhen != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen] = activityProperties.ProjectOpenActionWhen;
            }

            if (activityProperties.ProjectOpenPage != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage] = activityProperties.ProjectOpenPage;
            }

            if (activityProperties.HelpText != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HelpText] = activityProperties.HelpText;
            }

            if (activityProperties.ProjectOwner != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner] = activityProperties.ProjectOwner;
            }

            if (activityProperties.ProjectSku != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku] = activityProperties.ProjectSku;
            }

            if (activityProperties.Version != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Version] = activityProperties.Version;
            }

            if (activityProperties.FromVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion] = activityProperties.FromVersion;
            }

            if (activityProperties.FromFile != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromFile] = activityProperties.FromFile;
            }

            if (activityProperties.NonAccessible)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "False";
            }

            if (activityProperties.ContentVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion] = activityProperties.ContentVersion;
            }

            if (activityProperties.ProductId != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductId] = activityProperties.ProductId;
            }

            if (activityProperties.ProductUrl != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductUrl] = activityProperties.ProductUrl;
            }

            if (activityProperties.HasCompletion)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "False";
            }

            if (activityProperties.HasScore)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "False";
            }

            if (activityProperties.HasPerfEvents)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "False";
            }

            if (activityProperties.EmbedSymbols)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "False";
            }

            if (activityProperties.SmallPageThumbnails)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "False";
            }

            // The thumbnail is saved only when it is flagged and a URL is present. Otherwise the
            // stored thumbnail is cleared, so a missing URL removes an existing thumbnail.
            if (activityProperties.HasThumbnail && activityProperties.ThumbnailUrl != null)
            {
                // Strips the PNG data-URL prefix that ToImageDataUrl output carries, leaving bare
                // base64. Convert.FromBase64String throws a FormatException when the remainder is
                // not valid base64.
                var base64ImageRepresentation = activityProperties.ThumbnailUrl.Replace("data:image/png;base64,", "");
                var bytes = Convert.FromBase64String(base64ImageRepresentation);
                _manager.RootProject.SaveThumbnail(bytes);
            }
            else
            {
                _manager.RootProject.ClearThumbnail();
            }

            _manager.RootProject.Save();
        }

        /// <summary>
        /// Exact, case-sensitive match. Any other text, including an empty string, gives NotSet.
        /// </summary>
        private ActivityContentType DetermineActivityContentType(string contentTypeString)
        {
            return contentTypeString switch
            {
                "Onscreen" => ActivityContentType.Onscreen,
                "Print" => ActivityContentType.Print,
                _ => ActivityContentType.NotSet
            };
        }

        /// <summary>
        /// Splits the stored list on commas, and splits each entry at its first backslash into
        /// category and subcategory. Example: "Math\Algebra\Linear,Art" gives {Math,
        /// Algebra\Linear} and {Art}. Whitespace is not trimmed, and an empty string gives one
        /// entry with an empty category.
        /// </summary>
        private List<ActivityCategory> GetCategories(string categoryString)
        {
            var activityCategories = new List<ActivityCategory>();
            var split = categoryString.Split(',');

            foreach (var str in split)
            {
                var category = string.Empty;
                var subcategory = string.Empty;

                if (str.Contains('\\'))
                {
                    category = str.Split('\\')[0];
                    // Takes everything after the first backslash, so any further backslashes stay
                    // part of the subcategory.
                    subcategory = str[(category.Length + 1)..];

                    activityCategories.Add(new ActivityCategory
                    {
                        Category = category,
                        SubCategory = subcategory
                    });
                }
                else
                {
                    activityCategories.Add(new ActivityCategory
                    {
                        Category = str
                    });
                }
            }

            return activityCategories;
        }

        /// <summary>
        /// Flushes predictor data before anything else. It returns without exiting when no main
        /// window exists, and otherwise passes confirm to AtomSystem.ExitApplication.
        /// </summary>
        public async Task ExitRunMode(bool confirm)
        {
            _appMngr.Predictor?.FlushUserData();
            _logger.LogDebug("Exiting run mode {Confirm}", confirm);
            var mainWindow = _mainWindowHost?.MainWindow;
            if (mainWindow == null)
                return;
            await AtomSystem.ExitApplication(mainWindow, confirm, false);
        }

        private DateTime? TryConvertDateTime(string dateTimeStr)
        {
            try
            {
                // Parses with the invariant culture, matching how SaveProperties writes dates.
                return Convert.ToDateTime(dateTimeStr, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // A bad date is logged and returned as null, so one corrupt property does not stop
                // LoadProperties.
                _logger.LogWarning(ex, "Failed to convert DateTime {DateTimeStr}", dateTimeStr);
                return null;
            }
        }

        #region MainWindowHost Init
        private void OnMainWindowCreated()
        {
            // Subscribed after each window creation. Dispose removes the handler from the current
            // window.
            _mainWindowHost.MainWindow.PostPageChanged += MainWindow_PostPageChanged;
        }

        private void MainWindow_PostPageChanged(Page page)
        {
            PageChange?.Invoke();
        }

        #endregion

        #region AppManager Window Events

        private void AppUI_OnExitApp(bool alwaysExit)
        {
            // Maps the app UI's exit flag onto the two ExitRequestType values.
            ExitRequest?.Invoke(alwaysExit ? ExitRequestType.ExitAppAlwaysExit : ExitRequestType.ExitApp);
        }

        private void AppUI_OnTryExitRun()
        {
            ExitRequest?.Invoke(ExitRequestType.TryExitRun);
        }

        private void AppUI_OnDragDrop(bool isPending)
        {
            DragDrop?.Invoke(isPending);
        }

        /// <summary>
        /// Flushes predictor data and shuts the main window down. The page record is read before
        /// Shutdown so that, in Use mode, the PageClose script event receives the page that was
        /// showing.
        /// </summary>
        private void ShutdownMainWindow()
        {
            _appMngr.Predictor?.FlushUserData();
            var page = _mainWindowHost.MainWindow?.CurrentPage?.PageRecord;
            _mainWindowHost.MainWindow?.Shutdown();
            if (_mainWindowHost.Mode == ApplicationMode.Use)
                _mainWindowHost.MainWindow?.ExecuteProjectEvent(ScriptEventType.PageClose, page);
        }

        #endregion

        /// <summary>
        /// Tears everything down once. A half-initialized instance only releases the scope, manager
        /// and play copy. Otherwise the input interface is released before the window shuts down,
        /// then the host, converter, open-page manager and scope are disposed, and the cached
        /// references are cleared.
        /// </summary>
        public void Dispose()
        {
            // Tolerate double Dispose.
            if (_disposed)
            {
                _logger.LogDebug("ActivityManager.Dispose() called on already-disposed instance — ignoring.");
                return;
            }
            _disposed = true;

            _appMngr.AppUI.OnTryExitRun -= AppUI_OnTryExitRun;
            _appMngr.AppUI.OnExitApp -= AppUI_OnExitApp;
            _appMngr.AppUI.OnDragDrop -= AppUI_OnDragDrop;

            // No window host means LoadActivityFromManager never got that far, so only the scope,
            // manager and play copy can hold resources.
            if (_mainWindowHost == null)
            {
                _logger.LogDebug("Disposing ActivityManager that was not fully initialized.");
                _currentActivityScope?.Dispose();
                _currentActivityScope = null;
                _manager?.Dispose();
                _manager = null;
                DeletePlayCopy();
                return;
            }

            try
            {
                // Release the input interface before the main window shuts down.
                PelteMex.Rubicon.Input.InputManagerFactory.Instance().ReleaseInputInterface(_inputInterface);

                // Takes the host off the app UI list before it is shut down and disposed below.
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);

                if (_mainWindowHost.MainWindow != null)
                {
                    _mainWindowHost.MainWindow.PostPageChanged -= MainWindow_PostPageChanged;
                }
                else
                {
                    _logger.LogDebug("Dispose called with null MainWindow; this is expected when initialization did not complete before teardown.");
                }

                // Selection events are suspended before the window shuts down, so no selection
                // changes are raised during teardown.
                _designerInterface?.SuspendSelectionEvents();

                _drawingSurfaceInterface?.Dispose();

                ShutdownMainWindow();

                _mainWindowHost.Dispose();

                _activityConverterInterface?.Dispose();

                _openPageManager?.Dispose();
                // Disposing the scope triggers the project context's StopAll, because that
                // instance was registered with OnRelease.
                _currentActivityScope?.Dispose();
                _currentActivityScope = null;
                _drawingSurfaceInterface = null;
                _projectContext = null;
                _mainWindowHost = null;
                _openPageManager = null;
                _inputInterface = null;
                _designerInterface = null;
                _activityConverterInterface = null;
                _atomScriptInterface = null;
                _symbolEditorInterface = null;
                // Clears the app UI's current window, which LoadActivityFromManager had set to
                // this host.
                _appMngr.AppUI.CurrentWindow = null;
            }
            finally
            {
                // Runs even when the teardown above throws, so the file handle and the play copy
                // are always released.
                _manager?.Dispose();
                _manager = null;
                DeletePlayCopy();
            }
        }
    }
}
