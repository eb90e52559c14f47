/*
 * Adds, deletes, removes and duplicates page records in the current project context. Before a
 * deletion, ShutdownRecord and RecursiveValidateDelete drop media reference branches for nested
 * folders. CommitReferences runs next, and the record's own Delete runs last.
 */
using DataManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers;

public class PageRecordService : IPageRecordService
{
	private readonly MpsContext _projectContext;
	private readonly OpenPageManager _openPageManager;

	public PageRecordService(MpsContext projectContext, OpenPageManager openPageManager)
	{
		_projectContext = projectContext;
		_openPageManager = openPageManager;
	}

	public Page AddPage(MainWindow mainWindow, string name, int width, int height)
	{
		// The name is first made unique within the root project. The root's last page is passed to
		// NewPageProps as the reference page.
		name = _projectContext.RootProject.GenerateUniqueName(name, false);
		var lastPage = _projectContext.RootProject.LastPage();
		var pageProps = new NewPageProps(_projectContext.RootProject, lastPage, name, new System.Drawing.Size(width, height));
		return Page.NewPage(mainWindow, pageProps, (string)null);
	}

	public bool DeletePage(int pageId)
	{
		var page = _projectContext.GetPage(pageId);
		if (page != null)
		{
			// The page's own reference branch is dropped first, then its descendants'. Both happen
			// before CommitReferences and Delete.
			ShutdownRecord(page);
			RecursiveValidateDelete(page);
			_projectContext.MediaManager.CommitReferences();
			page.Delete();
		}
		// This is false when no page has the id, and then nothing has been changed.
		return page != null;
	}

	public void RemoveProject(int projectId)
	{
		var project = _projectContext.GetProject(projectId);
		if (project != null)
		{
			// Unlike DeletePage, the project itself is not passed to ShutdownRecord; only its
			// descendants are. A missing project is ignored.
			RecursiveValidateDelete(project);
			_projectContext.MediaManager.CommitReferences();
			project.Delete();
		}
	}

	public Page DuplicatePage(MainWindow mainWindow, int pageId, string name)
	{
		// An already open page is reused; otherwise the record is opened, and null is returned if
		// that yields no page.
		var sourcePage = _openPageManager.FindOpenPage(pageId)
			?? Page.OpenPage(mainWindow, _projectContext.GetPage(pageId));
		if (sourcePage == null)
			return null;

		// The copy is named uniquely within the source page's first parent and is given a default
		// size.
		var parentProject = _projectContext.GetProject(sourcePage.PageRecord.FirstParent.RecordID);
		name = parentProject.GenerateUniqueName(name, false);
		var pageProps = new NewPageProps(parentProject, sourcePage.PageRecord, name, default(System.Drawing.Size));
		return Page.NewPage(mainWindow, pageProps, sourcePage);
	}

	private void ShutdownRecord(DataRecord record)
	{
		if (record is MpsFolder folder)
			_projectContext.MediaManager.RemoveReferenceBranch(folder.GetRefPath());
	}

	private void RecursiveValidateDelete(DataFolder folder)
	{
		// Every child goes through ShutdownRecord, but only project and page children are recursed
		// into, cast to DataFolder.
		foreach (DataRecord child in folder)
		{
			ShutdownRecord(child);
			if (child.RecordType == DataRecordType.Project || child.RecordType == DataRecordType.Page)
				RecursiveValidateDelete((DataFolder)child);
		}
	}
}
