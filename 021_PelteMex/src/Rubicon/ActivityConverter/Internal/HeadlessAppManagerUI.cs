/*
 * Answers every UI question without a user: question and check methods reply Yes or true, async
 * pickers complete at once with null, editors return false or their input unchanged, and
 * notification methods and event accessors do nothing.
 */
namespace PelteMex.Rubicon.ActivityConverter.Internal;

using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.LWData;
using ProjectSys;

/// <summary>
/// Headless substitute for the app manager UI: every UI interaction is a no-op that
/// returns a neutral answer, and events are never raised.
/// </summary>
internal sealed class HeadlessAppManagerUI : IAppManagerUI
{
	/// <summary>
	/// The empty add and remove accessors drop every handler instead of storing it, so subscribing
	/// never keeps a subscriber alive.
	/// </summary>
	public event Action OnPageUpdated
	{
		add { }
		remove { }
	}

	public event Action OnTryExitRun
	{
		add { }
		remove { }
	}

	public event Action<bool> OnExitApp
	{
		add { }
		remove { }
	}

	public event Action<bool> OnDialogOpened
	{
		add { }
		remove { }
	}

	public event Action<bool> OnDragDrop
	{
		add { }
		remove { }
	}

	public string[] AppStrings => Array.Empty<string>();
	public IMainWindowHost CurrentWindow => null;
	/// <summary>
	/// 96 is the standard unscaled DPI, so any size scaled by DPI / 96 stays unchanged.
	/// </summary>
	public float DPI => 96f;
	/// <summary>
	/// Returns a new empty list on each read, so items a caller adds are not seen on the next read.
	/// </summary>
	public List<IMainWindowHost> OpenWindows => new();

	/// <summary>
	/// Yes lets a save prompt go ahead as though a user had agreed.
	/// </summary>
	public QueryResult QuerySavePage(Page page, bool allowCancel)
	{
		return QueryResult.Yes;
	}

	public QueryResult QueryPageName(Page page, bool saveAs, SavePageData data)
	{
		return QueryResult.Yes;
	}

	public void PageAdded(Page page, int projectID)
	{
	}

	public void PageUpdated(Page page)
	{
	}

	public void PageUpdated(int pageId, bool reloadPage)
	{
	}

	public void TryExitRun()
	{
	}
	public void ExitApp(bool alwaysExit)
	{
	}

	public void DragDrop(bool isPending)
	{
	}

	public void OnEditStatusChanged(MainWindow mainWindow, bool bStatus)
	{
	}

	/// <summary>
	/// Gives null when T is a reference type, so callers get no dialog to show.
	/// </summary>
	public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog
	{
		return default;
	}

	/// <summary>
	/// Accepts every project file version without asking.
	/// </summary>
	public bool CheckFileVersion(MpsManager mpsProject)
	{
		return true;
	}

	public QueryResult QueryNewPage(NewPageData data, NewPageQueryType type)
	{
		return QueryResult.Yes;
	}

	/// <summary>
	/// Already-completed tasks with null results let awaiting callers go on at once with no symbol
	/// chosen.
	/// </summary>
	public Task<QuerySymbolResult> QuerySymbol(string symbolText, MpsMediaCacheManager cacheManager)
	{
		return Task.FromResult<QuerySymbolResult>(null);
	}

	public Task<QueryPageResult> QueryPage(int excludePageId)
	{
		return Task.FromResult<QueryPageResult>(null);
	}

	public Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, FileExtInfo[] filters)
	{
		return Task.FromResult<string>(null);
	}

	public void SetStatusText(string statusText, StatusTextType type)
	{
	}

	public bool EditActionScript(System.Collections.Generic.List<IScriptEventOwner> eventOwnerList, ScriptEvent editEvent, bool isDifScripts)
	{
		return false;
	}

	/// <summary>
	/// Returning the given reference unchanged leaves the symbol as it was.
	/// </summary>
	public SymbolReference EditSymbolImage(SymbolReference symRef, bool saveToProject = false)
	{
		return symRef;
	}

	public void TryCreateGadget(Atom atom)
	{
	}

	/// <summary>
	/// Reports that no project was picked and sets filename to null.
	/// </summary>
	public bool OpenProjectDlg(out string filename)
	{
		filename = null;
		return false;
	}

	public void OnEnvironmentChanged(ProductType environment)
	{
	}

	public void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode)
	{
	}

	public void OnUndoChanged(IMainWindowHost appWindow)
	{
	}

	public void OnProjectChanged()
	{
	}

	public void OnProjectSetup()
	{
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

	public void OnChildTransformChanged(IMainWindowHost appWin, Atom child, AtomTransformType type)
	{
	}

	public void OnAppWinMouseMove(MouseEventArgs e)
	{
	}

	public void ToggleLoginText()
	{
	}
}
