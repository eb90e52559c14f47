/*
 * Duplicates a project inside its own parent, adding " Copy" to its name. It returns the new
 * record id, or -1 when the id does not resolve to an MpsProject.
 */
using DataManager;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Fonts;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// MPS-flavored helper for project records: duplicating a project within its parent.
/// </summary>
public class ProjectRecordService : IProjectRecordService
{
	private readonly IAppMngr _appMngr;
	private readonly MpsContext _projectContext;
	private readonly OpenPageManager _openPageManager;
	private readonly ITextMeasurementService _textMeasurementService;

	public ProjectRecordService(IAppMngr appMngr,
		MpsContext projectContext,
		OpenPageManager openPageManager,
		ITextMeasurementService textMeasurementService)
	{
		_projectContext = projectContext;
		_openPageManager = openPageManager;
		_appMngr = appMngr;
		_textMeasurementService = textMeasurementService;
	}

	public int DuplicateProject(int projectId)
	{
		// Any result of GetProject that is not an MpsProject, null included, ends in -1.
		if(_projectContext.GetProject(projectId) is MpsProject sourceProject)
		{
			var parentProject = sourceProject.FirstParent as MpsProject;
			var dc = new AtomDC(_textMeasurementService);
			// E.g. "Unit 1" becomes "Unit 1 Copy". Unlike DuplicatePage, no GenerateUniqueName
			// call is made here.
			var newProjectName = sourceProject.Name + " Copy";
			parentProject.Duplicate(_appMngr, dc, sourceProject, newProjectName, out var dupped);
			return dupped.RecordID;
		}
		return -1;
	}
}
