/*
 * Converts one Titan board file, or one package of them, into Atlas pages inside a project, doing
 * the work on a BackgroundWorker. ConvertActivity calls Initialize to reset per-run state and
 * resolve settings, then Import starts the worker. worker_DoWork unpacks a package into a unique
 * temp folder, maps each board path to a page path, scans boards for pop-ups, prepares them, and
 * exports each one within its own progress range. On cancellation or failure it removes the pages
 * recorded in _importedPageRecords, any project it created and the temp folder.
 * worker_RunWorkerCompleted then reports success, cancellation or a single warning key to the
 * completion handler, and on success it stores a uniform sheet size as the project's default page
 * size.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using Atom = PelteMex.Atom;
using Rubicon = PelteMex.Rubicon;
using SD = System.Drawing;
using System.Drawing.Imaging;
using ProjectSys;
using DataManager;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.TitanConverter
{
    public partial class AtlasPort : Rubicon.Rubicon.IAtlasPort
    {
        /// <summary>
        /// Each Import call creates a new worker here. Cancel and the progress cancellation probe
        /// both read this field, so they act on the most recent run.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Optional callback invoked with the stage and board path when a board finishes the pop-up
        /// scan, preparation or export. A board that fails or is skipped at a stage gets no call
        /// for that stage.
        /// </summary>
        internal Action<BoardStage, string>? BoardStageCompleted { get; set; }
        /// <summary>
        /// Set by Import. For a package, worker_DoWork replaces the single package path with the
        /// paths of the extracted boards.
        /// </summary>
        private List<string>? _boardPathList;

        /// <summary>
        /// When null, worker_DoWork creates a new relative project under ParentProject. Otherwise
        /// pages go straight into this project and AtlasHomeFolder is empty.
        /// </summary>
        private ProjectSys.MpsProject? _importProject;
        /// <summary>
        /// Name for the project the import creates. Null or empty becomes "Imported Pages", and a
        /// name already contained in ParentProject is replaced by a generated unique one.
        /// </summary>
        private string? _folderName;

        public const double TextWidthFactor = 0.15;
        public const double TextHeightFactor = 0.15;
        public const ushort UnknownID = 0;
        public const int ExplosionLimit = 15;

        /// <summary>
        /// ResetScale sets this to a fixed value before each board's view coordinates are
        /// recalculated.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// The values Initialize assigns first are replaced by stored settings (defaults 0, 50 and
        /// 5), and then by SettingsOverride when one is set.
        /// </summary>
        public int FidelityLevel { get; set; }
        public int SymbolateFidelityLevel { get; set; }
        public int WarningThreshold { get; set; }

        public bool AutoDividePages { get; set; }
        /// <summary>
        /// Falls back to "AutoPrinterFriendly" when neither the stored settings nor
        /// SettingsOverride supply a value.
        /// </summary>
        public string? DivideTargetPageSize { get; set; }
        public int DivideOrientation { get; set; }
        public bool KeepUndividedPage { get; set; }
        public bool CenterDividedContent { get; set; }
        /// <summary>
        /// Empty means no configured fallback. SubstituteMissingFont uses this font only for a
        /// plain fallback match, and only when this font resolves to a non-fallback match itself.
        /// </summary>
        public string FallbackFont { get; set; }
        private System.Drawing.Point _divideOrigin = System.Drawing.Point.Empty;

        /// <summary>
        /// Shared by the AtomDC of the local main window and by board coordinate recalculation.
        /// Font substitution runs only when this is the HarfBuzz bundled-font service.
        /// </summary>
        private readonly Rubicon.Rubicon.ITextMeasurementService _textMeasurementService;
        // Built-font name already reported for an unavailable Titan font; resets per import.
        private readonly Dictionary<string, string> _fontSubstitutions =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initialize replaces this with an empty list for every run. Font-substitution warnings
        /// are added only while it is non-null.
        /// </summary>
        public List<AtlasWarning>? WarningList { get; set; }
        /// <summary>
        /// Read only inside Initialize, so it must be set before ConvertActivity. Its null strings
        /// fall back to "AutoPrinterFriendly" and to empty.
        /// </summary>
        public Rubicon.Rubicon.AtlasPortSettings? SettingsOverride { get; set; }
        /// <summary>
        /// Pages recorded during the current run, in order, and cleared at the start of
        /// worker_DoWork. RemoveImportedPages uses indices into this list to undo either the whole
        /// run or one board's tail. A count of zero after every board has been processed raises
        /// NoBoardsConvertedException.
        /// </summary>
        private readonly List<MpsPage> _importedPageRecords = new List<MpsPage>();
        public int ImportedPageCount => _importedPageRecords.Count;

        /// <summary>
        /// Built in Initialize from the caller's progress handler and a cancellation probe. It must
        /// exist before Import, because worker_DoWork reports through it from its first step.
        /// </summary>
        private Progress _progress;
        /// <summary>
        /// Invoked exactly once per run by worker_RunWorkerCompleted, on error, cancellation or
        /// success.
        /// </summary>
        private Rubicon.Rubicon.ConvertActivityCompletionHandler _onComplete;

        // Identifiers for the localized conversion-outcome warnings.
        internal const string InvalidPackageWarningKey = "InvalidPackage";
        internal const string ConversionFailedWarningKey = "ConversionFailed";

        // Raised when none of the package's boards could be converted.
        internal const string NoBoardsConvertedWarningKey = "NoBoardsConverted";
        private readonly ILogger<AtlasPort> _logger;
        /// <summary>
        /// Holds the single sheet size seen so far. _resolvedSheetSizeVaries becomes true when a
        /// different or empty size arrives, and from then on this stays null for the rest of the
        /// run.
        /// </summary>
        private System.Nullable<System.Drawing.Size> _resolvedSheetSize;
        private bool _resolvedSheetSizeVaries;

        public AtlasPort(Rubicon.Rubicon.ITextMeasurementService textMeasurementService,
            ILogger<AtlasPort> logger)
        {
            _textMeasurementService = textMeasurementService;
            _logger = logger;
        }

        /// <summary>
        /// Resets every per-run collection, warning list and sheet-size flag, builds the local main
        /// window, then resolves settings. The order matters: hard-coded defaults come first,
        /// stored settings overwrite them, and SettingsOverride overwrites those.
        /// </summary>
        private void Initialize(ProjectSys.MpsProject parentProject, PelteMex.AppManager.IAppMngr appManager,
            Rubicon.Rubicon.ConvertActivityProgressHandler onProgress, Rubicon.Rubicon.ConvertActivityCompletionHandler onComplete)
        {
            // The lambda reads _worker each time it is called, so it sees the worker that Import
            // creates later, not the one (if any) present now.
            _progress = new Progress(onProgress,
                () => _worker != null && _worker.CancellationPending);
            _onComplete = onComplete;

            TitanBlockList = new List<TitanBlockEnum>();
            ExportingBitmaps = true;
            ExportingMetafiles = true;

            AllowLayoutCoercion = true;
            WarningThreshold = 5;
            FidelityLevel = 99;
            SymbolateFidelityLevel = 25;

            UseGlobalMacros = false;
            UseProjectVariables = false;

            WarningList = new List<AtlasWarning>();
            // Clearing this lets each run log every substitution again, rather than only the ones
            // new since an earlier run.
            _fontSubstitutions.Clear();
            _resolvedSheetSize = null;
            _resolvedSheetSizeVaries = false;

            PageDictionary = new Dictionary<string, string>();
            SymbolDictionary = new Dictionary<string, string>();
            AudioDictionary = new Dictionary<string, string>();
            VideoDictionary = new Dictionary<string, string>();
            TextDictionary = new Dictionary<string, string>();
            EmbeddedVariableDictionary = new Dictionary<string, bool>();

            // With a null appManager or parentProject, this leaves LocalMainWindow and
            // LocalMediaManager null rather than failing.
            CreateMainWindow(appManager, parentProject);
            ParentProject = parentProject;

            WarningThreshold = LWDataManager.Settings.GetInteger("ConverterWarningThreshold", 5);
            FidelityLevel = LWDataManager.Settings.GetInteger("ConverterFidelityLevel", 0);
            SymbolateFidelityLevel = LWDataManager.Settings.GetInteger("ConverterSymbolateFidelityLevel", 50);
            AutoDividePages = LWDataManager.Settings.GetBoolean("ConverterAutoDividePages", false);
            DivideTargetPageSize = LWDataManager.Settings.GetString("ConverterDivideTargetPageSize", "AutoPrinterFriendly");
            DivideOrientation = LWDataManager.Settings.GetInteger("ConverterDivideOrientation", 0);
            KeepUndividedPage = LWDataManager.Settings.GetBoolean("ConverterKeepUndividedPage", false);
            CenterDividedContent = LWDataManager.Settings.GetBoolean("ConverterCenterDividedContent", true);
            FallbackFont = LWDataManager.Settings.GetString("ConverterFallbackFont", string.Empty);

            if (SettingsOverride != null)
            {
                WarningThreshold = SettingsOverride.WarningThreshold;
                FidelityLevel = SettingsOverride.FidelityLevel;
                SymbolateFidelityLevel = SettingsOverride.SymbolateFidelityLevel;
                AutoDividePages = SettingsOverride.AutoDividePages;
                DivideTargetPageSize = SettingsOverride.DivideTargetPageSize ?? "AutoPrinterFriendly";
                DivideOrientation = SettingsOverride.DivideOrientation;
                KeepUndividedPage = SettingsOverride.KeepUndividedPage;
                CenterDividedContent = SettingsOverride.CenterDividedContent;
                FallbackFont = SettingsOverride.FallbackFont ?? string.Empty;
            }
        }

        /// <summary>
        /// Single-file entry point. It initializes, then imports the file under a folder named
        /// after it without its extension, so "Sets/Home.zbp" gives "Home". It returns once the
        /// worker has started, and results arrive through onComplete.
        /// </summary>
        public void ConvertActivity(string file, PelteMex.AppManager.IAppMngr appManager,
            ProjectSys.MpsProject parentProject, Rubicon.Rubicon.ConvertActivityProgressHandler onProgress,
            Rubicon.Rubicon.ConvertActivityCompletionHandler onComplete)
        {
            Initialize(parentProject, appManager, onProgress, onComplete);
            
            List<string> list = new List<string>();
            list.Add(file);

            string name = Path.GetFileNameWithoutExtension(file);
            Import(list, parentProject, name);
        }

        /// <summary>
        /// A name ending in .zbp or .zip, in any case, yields the boards TitanPackager lists inside
        /// it. Any other file yields just its own file name. The list is sorted with
        /// BoardPathSorter, so numbered boards appear in numeric order.
        /// </summary>
        public List<String> ListBoards(String file)
        {
            List<String> boardPathList;

            if (file.ToLower().EndsWith(".zbp") || file.ToLower().EndsWith(".zip"))
            {
                boardPathList = TitanPackager.GetBoardList(file);
            }
            else
            {
                boardPathList = new List<string>();
                boardPathList.Add(Path.GetFileName(file));
            }

            boardPathList.Sort(BoardPathSorter);

            return boardPathList;
        }

        public PelteMex.Atom.MainWindow? LocalMainWindow { get; set; }
        public ProjectSys.MpsMediaCacheManager? LocalMediaManager { get; set; }

        public Atom.Page? CurrentAtlasPage { get; set; }

        public Atom.Atom? CurrentAtlasAtom { get; set; }
        public Atom.AtomOpen? CurrentAtlasParent { get; set; }

        public Atom.Button? CurrentAtlasButton { get; set; }

        public bool AllowLayoutCoercion { get; set; }

        public List<string>? BoardPathList { get; set; }
        public string? CurrentBoardPath { get; set; }

        public List<TitanBlockEnum>? TitanBlockList { get; set; }

        public Dictionary<string, string>? PageDictionary { get; set; }
        public Dictionary<string, string>? SymbolDictionary { get; set; }
        public Dictionary<string, string>? AudioDictionary { get; set; }
        public Dictionary<string, string>? VideoDictionary { get; set; }
        public Dictionary<string, string>? TextDictionary { get; set; }
        public Dictionary<string, bool>? EmbeddedVariableDictionary { get; set; }
        public bool NeedsVariableRefresh { get; set; }

        public TitanSnapbackEnum SnapbackMethod { get; set; }

        public ProjectSys.MpsProject? ParentProject { get; set; }
        public ProjectSys.MpsProject? TitanProject { get; set; }

        public string? TitanHomeFolderPath { get; set; }
        public string? AtlasHomeFolder { get; set; }

        public bool UseGlobalMacros { get; set; }
        public bool UseProjectVariables { get; set; }

        public bool ExportingBitmaps { get; set; }
        public bool ExportingMetafiles { get; set; }

        List<string> extractedFolders = new List<string>();

        /// <summary>
        /// TitanBlockList acts as a stack of open blocks, and these properties read its top. It is
        /// null until Initialize runs, so reading them earlier throws.
        /// </summary>
        public bool InAnyBlock
        {
            get
            {
                return TitanBlockList.Count > 0;
            }
        }

        /// <summary>
        /// Returns the innermost open block, or TitanBlockEnum.Null when no block is open.
        /// </summary>
        public TitanBlockEnum BlockTail
        {
            get
            {
                if (TitanBlockList.Count > 0)
                {
                    return TitanBlockList[TitanBlockList.Count - 1];
                }
                return TitanBlockEnum.Null;
            }
        }

        /// <summary>
        /// True when the innermost block is random, with or without an option. Blocks further out
        /// are not consulted.
        /// </summary>
        public bool InDangerousBlock
        {
            get
            {
                return (BlockTail == TitanBlockEnum.RandomWithoutOption) || (BlockTail == TitanBlockEnum.RandomWithOption);
            }
        }

        public bool InOptionBlock
        {
            get
            {
                return BlockTail == TitanBlockEnum.RandomWithOption;
            }
        }

        /// <summary>
        /// Only requests cancellation. worker_DoWork checks the request before each board and also
        /// handles OperationCanceledException thrown within a board. Both paths remove recorded
        /// pages, the created project and the temp folder, then mark the run cancelled.
        /// </summary>
        public void Cancel()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
            }
        }

        /// <summary>
        /// Builds a main window with a NullMainWndHost and an AtomDC that shares the text
        /// measurement service. The media manager is taken from that window.
        /// </summary>
        public void CreateMainWindow(PelteMex.AppManager.IAppMngr appManager, ProjectSys.MpsProject parentProject)
        {
            if (appManager == null || parentProject == null)
            {
                LocalMainWindow = null;
                LocalMediaManager = null;
                return;
            }

            var host = new Rubicon.AppManager.NullMainWndHost();
            PelteMex.Core.IAtomDC dc = new Rubicon.Drawing.AtomDC(_textMeasurementService);

            LocalMainWindow = new PelteMex.Atom.MainWindow(appManager, new ProjectSys.MpsContext(parentProject.DataManager as ProjectSys.MpsManager, appManager.ScriptEngine), host, dc);
            LocalMediaManager = LocalMainWindow.MediaManager;
        }

        /// <summary>
        /// Stores the arguments for worker_DoWork and starts a new worker without waiting for it.
        /// The returned value is TitanProject as it stands right after RunWorkerAsync, or null when
        /// it equals ParentProject. The worker assigns TitanProject asynchronously.
        /// </summary>
        public ProjectSys.MpsProject? Import(List<string> boardPathList, ProjectSys.MpsProject? importProject, string? folderName)
        {
            _boardPathList = boardPathList;
            _importProject = importProject;
            _folderName = folderName;

            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.RunWorkerAsync();

            if (TitanProject != ParentProject) return TitanProject;

            return null;
        }

        /// <summary>
        /// Runs on the worker thread through fixed progress points: 5% preparing, 10% unpacking,
        /// 20% path mapping, 30% pop-up scan and 40% preparation. The remaining range up to 97% for
        /// a package, or 100% otherwise, is split between the boards. Each pass loads every board
        /// afresh. Any exception escaping the outer try undoes the run and is rethrown to
        /// RunWorkerCompleted.
        /// </summary>
        private void worker_DoWork(object? sender, DoWorkEventArgs? e)
        {
            _importedPageRecords.Clear();

            string? tempPath = null;
            bool titanProjectCreatedByImport = false;

            string listFolderName = "";

            bool isPackage = HasPackage(_boardPathList);

            // A package is accepted only on its own. The check comes before the try because
            // nothing has been created yet that would need undoing.
            if (isPackage && _boardPathList.Count > 1)
            {
                throw new Exception("Multiple packages or mixed boards and packages");
            }

            _progress.Report(0.05f, "preparing");

            try
            {
                if (isPackage)
                {
                    listFolderName = TitanPackager.GetFolderName(_boardPathList[0]);
                    if (listFolderName == null)
                    {
                        listFolderName = "";
                    }
                }

                if (isPackage)
                {
                    _progress.Report(0.1f, "unpacking");
                    
                    // Use a subfolder of the system temp directory
                    // and avoid the problem of multiple writers, in the case
                    // that the user drops multiple packages simultaneously.
                    tempPath = Path.Combine(Path.GetTempPath(), "Boardmaker Studio");
                    tempPath = Path.Combine(tempPath, Guid.NewGuid().ToString());
                    // Resetting the list of expanded nested packages lets this package's nested
                    // archives be expanded afresh.
                    extractedFolders.Clear();
                    _boardPathList = ExpandFile(_boardPathList[0], tempPath, listFolderName);

                    // This InvalidDataException reaches RunWorkerCompleted and is reported as
                    // InvalidPackageWarningKey.
                    if (_boardPathList.Count == 0)
                    {
                        throw new InvalidDataException("The package contains no boards to convert.");
                    }

                    // EstablishPath strips this root from each board path. For a loose board it is
                    // the board's own directory.
                    TitanHomeFolderPath = tempPath;
                }
                else
                {
                    TitanHomeFolderPath = Path.GetDirectoryName(_boardPathList[0]);
                }

                if (_importProject == null)
                {
                    if (string.IsNullOrEmpty(_folderName))
                    {
                        _folderName = "Imported Pages";
                    }

                    AtlasHomeFolder = _folderName;

                    if (ParentProject != null && ParentProject.Contains(_folderName))
                    {
                        AtlasHomeFolder = ParentProject.GenerateUniqueName(_folderName);
                    }

                    // Only a project created here is flagged for removal on cancellation or
                    // failure. A caller-supplied project is never removed.
                    TitanProject = ParentProject.AddRelativeProject(AtlasHomeFolder);
                    titanProjectCreatedByImport = TitanProject != null;

                    AtlasHomeFolder = TitanProject.GetFullPathName();

                    // A root path is turned into an empty string so EstablishPath does not prefix
                    // page paths with a separator.
                    if (AtlasHomeFolder == "\\" || AtlasHomeFolder == "/")
                    {
                        AtlasHomeFolder = "";
                    }
                }
                else
                {
                    TitanProject = _importProject;
                    AtlasHomeFolder = "";
                }

                // Sorting gives numeric order for boards that share a folder and name stem, so
                // "page2" exports before "page10".
                _boardPathList.Sort(BoardPathSorter);

                string lowerTitanHomeFolder = TitanHomeFolderPath.ToLower();

                _progress.Report(0.2f, "analyzing");
                // Every board path is mapped before any board is exported. A duplicate path would
                // throw from Dictionary.Add and send the run to the outer catch.
                foreach (string boardPath in _boardPathList)
                {
                    EstablishPath(boardPath, lowerTitanHomeFolder);
                }

                _progress.Report(0.3f, "analyzingPopups");
                List<string> popupPathList = new List<string>();
                // A board that fails to load or scan is logged and given a warning, but the loop
                // carries on. Cancellation is not caught here and still aborts the run.
                foreach (string boardPath in _boardPathList)
                {
                    try
                    {
                        TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                        if (titanBoard == null)
                        {
                            continue;
                        }

                        AddPopups(titanBoard, popupPathList);
                        BoardStageCompleted?.Invoke(BoardStage.PopupScan, boardPath);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        _logger?.LogWarning(ex, "Could not scan board {BoardPath} for pop-ups.", boardPath);
                        AddWarning(WarningTypeEnum.Unknown, boardPath);
                    }
                }

                _progress.Report(0.4f, "preparingBoards");
                // The preparation pass sets the board flags, applies scale and font substitution,
                // and exports global macros. A failure here only produces a warning, and the board
                // is still attempted in the export pass.
                foreach (string boardPath in _boardPathList)
                {
                    try
                    {
                        CurrentBoardPath = boardPath;
                        TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                        if (titanBoard == null)
                        {
                            continue;
                        }

                        titanBoard.IsPopup = IsBoardPathInList(boardPath, popupPathList);
                        titanBoard.HasQuickMode = HasSpecificAction(titanBoard, TitanActionEnum.AnyQuickMode);
                        titanBoard.HasQuickPicture = HasSpecificAction(titanBoard, TitanActionEnum.QuickPicture);
                        titanBoard.HasPreviewDisplay = HasPreviewDisplay(titanBoard);

                        ResetScale(titanBoard);
                        ExportGlobalMacros(titanBoard);
                        BoardStageCompleted?.Invoke(BoardStage.Preparation, boardPath);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        _logger?.LogWarning(ex, "Could not prepare board {BoardPath}.", boardPath);
                        AddWarning(WarningTypeEnum.Unknown, boardPath);
                    }
                }

                // The export range is split by board count. For board 2 of 4, boardStart uses the
                // fraction 0.25 of the range and boardEnd uses 0.5.
                int total = Math.Max(1, _boardPathList.Count);
                int boardIndex = 1;

                // The last 3% is reserved for removing the temporary files of a package.
                float editableExportEnd = isPackage ? 0.97f : 1f;

                foreach (string boardPath in _boardPathList)
                {
                    // Cancellation is checked between boards. It undoes everything recorded so far
                    // and sets e.Cancel, so RunWorkerCompleted reports a cancelled run.
                    if (_worker != null && _worker.CancellationPending)
                    {
                        RemoveImportedPages();
                        RemoveCreatedProject(titanProjectCreatedByImport);
                        if (isPackage && tempPath != null && Directory.Exists(tempPath))
                        {
                            Directory.Delete(tempPath, true);
                        }
                        e.Cancel = true;
                        return;
                    }

                    // boardIndex starts at 1, so the first board's start fraction is 0.
                    int currentBoard = boardIndex;
                    System.Collections.Generic.Dictionary<string, string> arguments =
                        Progress.CreateBoardParams(currentBoard, total, boardPath);

                    // Each board has an equal share of the export range.
                    float boardStart = Progress.InterpolateProgress(0.45f, editableExportEnd, (currentBoard - 1f) / total);
                    float boardEnd = Progress.InterpolateProgress(0.45f, editableExportEnd, (float)currentBoard / total);
                    boardIndex++;

                    _progress.Report(boardStart, "importingBoard", arguments);
                    CurrentBoardPath = boardPath;

                    // A board whose conversion fails part-way must not leave partial pages
                    // behind: remember how far this board's pages got so they can be removed.
                    int pageChecksum = _importedPageRecords.Count;

                    try
                    {
                        TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                        // Unlike the earlier passes, an unloadable board here also produces an
                        // InvalidBoard warning.
                        if (titanBoard == null)
                        {
                            AddWarning(WarningTypeEnum.InvalidBoard, boardPath);
                            continue;
                        }

                        titanBoard.IsPopup = IsBoardPathInList(boardPath, popupPathList);
                        titanBoard.HasQuickMode = HasSpecificAction(titanBoard, TitanActionEnum.AnyQuickMode);
                        titanBoard.HasQuickPicture = HasSpecificAction(titanBoard, TitanActionEnum.QuickPicture);
                        titanBoard.HasPreviewDisplay = HasPreviewDisplay(titanBoard);

                        ResetScale(titanBoard);

                        // BeginBoard and EndBoard bracket the board so that its button-level
                        // progress maps into boardStart..boardEnd. The finally block closes the
                        // bracket even when the export throws.
                        _progress.BeginBoard(titanBoard?.ButtonCount ?? 0, arguments, boardStart, boardEnd, "importingBoard");
                        try
                        {
                            ExportBoardWithOptionalDivide(titanBoard, arguments, boardStart, boardEnd);
                            BoardStageCompleted?.Invoke(BoardStage.Export, boardPath);
                        }
                        finally
                        {
                            _progress.EndBoard();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation raised inside a board undoes the whole run, not just this
                        // board.
                        RemoveImportedPages();
                        RemoveCreatedProject(titanProjectCreatedByImport);

                        if (isPackage && tempPath != null && Directory.Exists(tempPath))
                        {
                            Directory.Delete(tempPath, true);
                        }

                        e.Cancel = true;

                        return;
                    }
                    catch (Exception ex)
                    {
                        // One malformed board must not abort the whole package; skip it,
                        // remove any partial pages it might have created, and carry on.
                        _logger?.LogWarning(ex, "Could not convert board {BoardPath}; skipping it.", boardPath);
                        // Only records from pageChecksum on are removed, so pages of boards that
                        // converted earlier stay. For example, with 5 pages before this board and
                        // 7 after its failure, indices 6 and 5 are removed.
                        RemoveImportedPages(pageChecksum);
                        AddWarning(WarningTypeEnum.InvalidBoard, boardPath);
                    }
                }

                // With no recorded page left, this exception goes through the outer catch, which
                // cleans up and rethrows it. It is reported as NoBoardsConvertedWarningKey.
                if (_importedPageRecords.Count == 0)
                {
                    throw new NoBoardsConvertedException();
                }

                // On success, a failure to delete the temp folder is only logged, because the
                // pages are already in place.
                if (isPackage && tempPath != null)
                {
                    _progress.Report(1f, "removingTemporaryFiles");
                    try
                    {
                        Directory.Delete(tempPath, true);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        _logger?.LogWarning(ex, "Could not remove temporary files at {TempPath}.", tempPath);
                    }
                }
            }
            catch
            {
                // Undoes the whole run, then rethrows so RunWorkerCompleted receives the error.
                RemoveImportedPages();
                RemoveCreatedProject(titanProjectCreatedByImport);

                if (tempPath != null && Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }

                throw;
            }
        }

        /// <summary>
        /// On error, the run is logged and the handler gets false with one warning key. Otherwise
        /// the resolved sheet size is stored only for an uncancelled run, and a failure there is
        /// just logged. The handler then gets e.Cancelled and every accumulated warning key.
        /// </summary>
        private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _logger?.LogError(e.Error, "Activity conversion failed.");

                // Report only a localized warning key; keep the exception text out of the report.
                string warningKey = e.Error.GetBaseException() switch
                {
                    InvalidDataException => InvalidPackageWarningKey,
                    NoBoardsConvertedException => NoBoardsConvertedWarningKey,
                    _ => ConversionFailedWarningKey
                };

                _onComplete.Invoke(false, new[] { warningKey });
            }
            else
            {
                if (!e.Cancelled)
                {
                    try
                    {
                        SaveResolvedSheetAsActivityDefault();
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Could not store the converted page size as the activity default.");
                    }
                }

                _onComplete.Invoke(e.Cancelled, GetWarningKeys().ToArray());
            }
        }

        /// <summary>
        /// Keeps a size only while every recorded size matches. For 1100x850 then 1100x850 the
        /// value is kept. A following 850x1100, or any empty size, sets the flag, clears the value
        /// and ignores all later calls.
        /// </summary>
        private void RecordResolvedSheet(System.Drawing.Size sheetSize)
        {
            if (_resolvedSheetSizeVaries)
            {
                return;
            }

            if (sheetSize.IsEmpty || (_resolvedSheetSize.HasValue && _resolvedSheetSize.Value != sheetSize))
            {
                _resolvedSheetSizeVaries = true;
                _resolvedSheetSize = null;
                return;
            }

            _resolvedSheetSize = sheetSize;
        }

        /// <summary>
        /// Writes the size as "WidthxHeight", for example "1100x850", to DefaultPageSize and saves
        /// the project. Nothing is written when no size was kept or there is no parent project.
        /// </summary>
        private void SaveResolvedSheetAsActivityDefault()
        {
            if (!_resolvedSheetSize.HasValue || ParentProject == null)
            {
                return;
            }

            System.Drawing.Size size = _resolvedSheetSize.Value;
            ParentProject.Properties[ContentPropertyList.Type.DefaultPageSize] = $"{size.Width}x{size.Height}";
            ParentProject.Save();
        }

        /// <summary>
        /// Walks from the last record down to firstIndex, removing each page from its first parent
        /// folder. Errors for individual pages are swallowed. The walked records are then dropped,
        /// and firstIndex 0 undoes the whole run.
        /// </summary>
        private void RemoveImportedPages(int firstIndex = 0)
        {
            for (int index = _importedPageRecords.Count - 1; index >= firstIndex; index--)
            {
                try
                {
                    MpsPage page = _importedPageRecords[index];
                    DataManager.DataFolder? folder = page?.FirstParent;

                    if (page != null && folder != null)
                    {
                        folder.Remove(page, true);
                    }
                }
                catch
                {
                    // Cleanup must not mask the import error.
                }
            }

            _importedPageRecords.RemoveRange(firstIndex, _importedPageRecords.Count - firstIndex);
        }

        /// <summary>
        /// Removes TitanProject from its first parent only when this run created it, then clears
        /// the reference so a later cleanup does nothing.
        /// </summary>
        private void RemoveCreatedProject(bool createdByCurrentImport)
        {
            if (!createdByCurrentImport || TitanProject == null)
            {
                return;
            }

            DataManager.DataFolder? folder = TitanProject.FirstParent;
            if (folder != null)
            {
                folder.Remove(TitanProject, true);
            }

            TitanProject = null;
        }

        // Examine the source file and expand the paths

        public List<string> ExpandFile(string sourcePath, string targetFolderPath, string baseFolderName)
        {
            // After extraction, every .zip or .zbp at the top of the target folder that is not yet
            // in extractedFolders is expanded into the same folder, recursively. extractedFolders
            // prevents a nested package from being expanded twice. The combined result is returned
            // without duplicates.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("fileName", Path.GetFileName(sourcePath));

            _progress.Report(0.1f, "expanding", parameters);
            List<string> result = TitanPackager.ExpandFile(sourcePath, targetFolderPath, baseFolderName);
            WarnAboutUnextractedBoards(sourcePath, result);

            if (Directory.Exists(targetFolderPath))
            {
                foreach (string containedFile in GetFiles(targetFolderPath, "*.zip|*.zbp", SearchOption.TopDirectoryOnly))
                {
                    if (!extractedFolders.Contains(containedFile))
                    {
                        extractedFolders.Add(containedFile);
                        result.AddRange(ExpandFile(containedFile, targetFolderPath, baseFolderName));
                    }
                }
            }

            return result.Distinct().ToList();
        }

        // A package entry whose board file could not be read or extracted has no path in the
        // returned list; report it against its package-relative path.
        private void WarnAboutUnextractedBoards(string packagePath, List<string> extractedBoardPaths)
        {
            // Every board TitanPackager lists in the package must match the end of some extracted
            // path. Any listed board with no match is reported as an InvalidBoard warning.
            List<string> normalizedExtracted = extractedBoardPaths.Select(NormalizeSeparators).ToList();

            foreach (string boardPath in TitanPackager.GetBoardList(packagePath))
            {
                char separator = Path.DirectorySeparatorChar;
                // The leading separator makes "Home" match only a whole path component, not the
                // end of "MyHome". The comparison is ordinal, so the case must match as well.
                string suffix = string.Concat(separator, NormalizeSeparators(boardPath));

                if (!normalizedExtracted.Any(path => path.EndsWith(suffix, StringComparison.Ordinal)))
                {
                    AddWarning(WarningTypeEnum.InvalidBoard, boardPath);
                }
            }
        }

        private static string NormalizeSeparators(string path)
        {
            // Both kinds of slash become the platform separator, so paths from the package listing
            // and from the file system compare equally.
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static IEnumerable<string> GetFiles(string sourceFolder, string filters, SearchOption searchOption)
        {
            // Several patterns may match the same file, so list each file only once.
            return filters.Split('|')
                .SelectMany(filter => Directory.GetFiles(sourceFolder, filter, searchOption))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Returns true when any path has a .zbp or .zip extension, in any case. An empty list
        /// returns false.
        /// </summary>
        public static bool HasPackage(List<string> boardPathList)
        {
            foreach (string item in boardPathList)
            {
                string extension = Path.GetExtension(item).ToLower();
                if (extension == ".zbp" || extension == ".zip") return true;
            }

            return false;
        }

        /// <summary>
        /// Compares case-insensitively. Paths in different folders use a plain comparison of the
        /// lowered paths. In the same folder, names with the same core and trailing numbers compare
        /// numerically, so "page2" comes before "page10". "page" against "page1" falls back to
        /// string order because the first has no number (value -1).
        /// </summary>
        public static int BoardPathSorter(string path1, string path2)
        {
            string lowerPath1 = path1.ToLowerInvariant();
            string lowerPath2 = path2.ToLowerInvariant();

            // Keep boards from different package folders in separate blocks.
            string dir1 = Path.GetDirectoryName(lowerPath1);
            string dir2 = Path.GetDirectoryName(lowerPath2);
            if (string.CompareOrdinal(dir1, dir2) != 0)
            {
                return string.Compare(lowerPath1, lowerPath2);
            }

            string file1 = Path.GetFileNameWithoutExtension(lowerPath1);
            string file2 = Path.GetFileNameWithoutExtension(lowerPath2);

            string core1 = GetCoreName(file1, out int value1);
            string core2 = GetCoreName(file2, out int value2);

            if (string.CompareOrdinal(core1, core2) == 0 && value1 >= 0 && value2 >= 0)
            {
                if (value1 < value2) return -1;
                if (value1 > value2) return 1;
            }

            return string.Compare(lowerPath1, lowerPath2);
        }

        /// <summary>
        /// Splits off a trailing run of digits. "page12" gives "page" and 12, "page" gives "page"
        /// and -1, and "123" gives "" and 123. Null or empty text is returned unchanged with -1. A
        /// digit run beyond the int range makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public static string GetCoreName(string text, out int value)
        {
            value = -1;
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            for (int index = text.Length - 1; index >= 0; index--)
            {
                if (!char.IsDigit(text[index]))
                {
                    if (index == text.Length - 1)
                    {
                        return text;
                    }

                    value = System.Convert.ToInt32(text.Substring(index + 1));
                    return text.Substring(0, index + 1);
                }
            }

            value = System.Convert.ToInt32(text);
            return "";
        }

        /// <summary>
        /// Assumes boardPath starts with TitanHomeFolderPath and drops it plus one separator. A
        /// board at the root maps to AtlasHomeFolder/file, and one in a subfolder maps to
        /// AtlasHomeFolder/sub/file, in both cases without the extension. With home "T", board
        /// "T/Sets/Home.zbd" and AtlasHomeFolder "Imported Pages", the result is "Imported
        /// Pages/Sets/Home".
        /// </summary>
        private void EstablishPath(string boardPath, string lowerTitanHomeFolder)
        {
            CurrentBoardPath = boardPath;

            String atlasPartialPath = "";
            string boardFolderName = "";
            string boardFileName = "";

            string relativePath = boardPath.Substring(TitanHomeFolderPath.Length + 1);

            if (Path.GetDirectoryName(relativePath) == "")
            {
                boardFileName = Path.GetFileNameWithoutExtension(boardPath);

                if ((AtlasHomeFolder.Length > 0))
                {
                    atlasPartialPath = Path.Combine(AtlasHomeFolder, boardFileName);
                }
                else
                {
                    atlasPartialPath = boardFileName;
                }

            }
            else
            {
                boardFolderName = Path.GetDirectoryName(relativePath);
                boardFileName = Path.GetFileNameWithoutExtension(relativePath);

                if ((AtlasHomeFolder.Length > 0))
                {
                    atlasPartialPath = Path.Combine(AtlasHomeFolder, boardFolderName, boardFileName);
                }
                else
                {
                    atlasPartialPath = Path.Combine(boardFolderName, boardFileName);
                }
            }
            
            PageDictionary.Add(boardPath, atlasPartialPath);
        }

        /// <summary>
        /// Stops at the first Preview button. A board without buttons returns false.
        /// </summary>
        private bool HasPreviewDisplay(TitanBoard titanBoard)
        {
            foreach (TitanButton titanButton in titanBoard)
            {
                if (titanButton.ButtonType == TitanButtonType.Preview)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called in both the preparation pass and the export pass, because each pass loads a fresh
        /// copy of the board.
        /// </summary>
        public void ResetScale(TitanBoard titanBoard)
        {
            Scale = 0.0009600000000;

            // Swap any board font the platform can't load for its closest bundled
            // equivalent before measuring and rendering.
            SubstituteMissingFonts(titanBoard);

            titanBoard.RecalculateViewCoordinates(this.Scale, _textMeasurementService);
        }

        // Maps each button (and text item) font the platform can't resolve to its closest
        // bundled equivalent, in place. A no-op when the text measurement service doesn't
        // know the bundled fonts.
        private void SubstituteMissingFonts(TitanBoard titanBoard)
        {
            if (_textMeasurementService is not Rubicon.Rubicon.HarfBuzzTextMeasurementService bundled)
            {
                return;
            }

            // Warn once per board rather than once per substituted font reference.
            bool boardUsedSubstituteFont = false;

            foreach (TitanButton titanButton in titanBoard)
            {
                // The |= operator does not short-circuit, so every font is still examined once the
                // flag is set.
                boardUsedSubstituteFont |= SubstituteMissingFont(titanButton.Status?.Font, bundled);

                foreach (TitanTextItem titanTextItem in titanButton.ItemList.OfType<TitanTextItem>())
                {
                    boardUsedSubstituteFont |= SubstituteMissingFont(titanTextItem.Font, bundled);
                }
            }

            // One warning per board at most, and only while WarningList exists.
            if (boardUsedSubstituteFont && WarningList != null)
            {
                AddWarning(WarningTypeEnum.FontSubstituted, titanBoard);
            }
        }

        /// <summary>
        /// A null font or a None match leaves the font unchanged. Any other non-fallback match
        /// renames the font silently and returns false. Only a plain fallback returns true, which
        /// is the case that triggers the board warning. An empty name is requested as "Arial".
        /// </summary>
        private bool SubstituteMissingFont(TitanFont titanFont, Rubicon.Rubicon.HarfBuzzTextMeasurementService bundled)
        {
            if (titanFont == null)
            {
                return false;
            }

            string requestedFont = string.IsNullOrEmpty(titanFont.Name)
                ? "Arial"
                : titanFont.Name;

            string builtInFont = bundled.ResolveBundledFamily(
                PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.FontMapHelper.GetFont(requestedFont),
                out Rubicon.Rubicon.BundledFontMatch match);

            if (match == Rubicon.Rubicon.BundledFontMatch.None)
            {
                return false;
            }

            titanFont.Name = builtInFont;

            if (match != Rubicon.Rubicon.BundledFontMatch.Fallback)
            {
                return false;
            }

            // Only a plain fallback is replaced by the configured font, and only when
            // that font is available itself.
            if (!string.IsNullOrEmpty(FallbackFont))
            {
                string configuredFont = bundled.ResolveBundledFamily(
                    PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.FontMapHelper.GetFont(FallbackFont),
                    out Rubicon.Rubicon.BundledFontMatch configuredMatch);

                // For example, a requested font that falls back to a bundled font becomes the
                // configured FallbackFont when that font resolves to anything other than Fallback,
                // and the log then names the configured font.
                if (configuredMatch != Rubicon.Rubicon.BundledFontMatch.Fallback)
                {
                    builtInFont = configuredFont;
                    titanFont.Name = builtInFont;
                }
            }

            // TryAdd keeps the first mapping per requested name, ignoring case, so each missing
            // font is logged once per run however many buttons use it.
            if (_fontSubstitutions.TryAdd(requestedFont, builtInFont))
            {
                _logger.LogInformation(
                    "Board font '{Font}' is not available in the app; converted with '{Substitute}'.",
                    requestedFont, builtInFont);
            }

            return true;
        }
    }
}
