using DataManager;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Fonts;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;
using PelteMex.Rubicon.Images;

namespace PelteMex.Rubicon.Activities.Helpers;

/// <summary>
/// MPS-flavored project importer constructing the <see cref="IAtomDC"/> that MPS <c>Import</c>
/// methods require. The source is loaded via <see cref="IActivityLoader"/> in read-only mode;
/// the destination is the injected manager.
/// </summary>
public class ProjectImporter : IProjectImporter
{
	private readonly IAppMngr _appMngr;
	private readonly MpsManager _manager;
	private readonly IActivityLoader _loader;
	private readonly ITextMeasurementService _textMeasurementService;

	public ProjectImporter(IAppMngr appMngr,
		MpsManager manager,
		IActivityLoader loader,
		ITextMeasurementService textMeasurementService)
	{
		_appMngr = appMngr;
		_manager = manager;
		_loader = loader;
		_textMeasurementService = textMeasurementService;
	}

	public int ImportPage(PageImportOptions options)
	{
		// The source may be a file already open in this app, in which case its live state is used
		// and not disposed.
		using var source = _loader.LoadProjectReadOnly(options.FromFileName);
		// With no page id, the first page of the source file is used.
		DataRecord sourceRecord = options.FromPageId.HasValue
			? source.Value.GetRecord(options.FromPageId.Value)
			: source.Value.FindFirstPage(false);
		// A missing record or one that is not a page stops the import before the destination is
		// touched.
		if (sourceRecord is not MpsPage sourcePage)
			throw new InvalidOperationException(
				$"Source record {options.FromPageId} in file {options.FromFileName} is not a page - actual type {sourceRecord?.ObjectTypeID}");

		// With no destination id, the page goes into the destination's root project.
		DataRecord destRecord = options.ToProjectId.HasValue
			? _manager.GetRecord(options.ToProjectId.Value)
			: _manager.RootProject;
		if (destRecord is not MpsProject destFolder)
			throw new InvalidOperationException(
				$"Destination record {options.ToProjectId} in file {_manager.FullPath} is not a folder - actual type {destRecord?.ObjectTypeID}");

		var dc = new AtomDC(_textMeasurementService);

		// Rubicon's Import* are responsible for adding the page to the destination folder,
		// at the correct sibling position, and recording copied media in the destination's
		// reference list. Do NOT call folder.Insert(newPage) here - it would re-insert the
		// page and wipe whatever the import method just linked into the folder.
		var importSuccess = destFolder.Import(_appMngr, dc, sourcePage, options.NewPageName ?? sourceRecord.Name, out var newPage, source.Value.RootProject);
		if (!importSuccess)
			throw new Exception("Error importing project");

		// Returns the record id of the page created in the destination.
		return newPage.RecordID;
	}

	public int ImportActivity(ActivityImportOptions options)
	{
		using var source = _loader.LoadProjectReadOnly(options.FromFileName);
		if (source.Value.RootProject is not MpsRootProject sourceRecord)
			throw new InvalidOperationException(
				$"Root record in file {options.FromFileName} is not a project - actual type {source.Value.RootProject?.ObjectTypeID}");

		DataRecord destRecord = options.ToProjectId.HasValue
			? _manager.GetRecord(options.ToProjectId.Value)
			: _manager.RootProject;
		if (destRecord is not MpsProject destProject)
			throw new InvalidOperationException(
				$"Destination record {options.ToProjectId} in file {_manager.FullPath} is not a folder - actual type {destRecord?.ObjectTypeID}");

		var dc = new AtomDC(_textMeasurementService);

		// Same as ImportPage: MPS Import* re-parent and insert the record themselves.
		var importSuccess = destProject.Import(_appMngr, dc, sourceRecord, options.NewActivityName ?? Path.GetFileNameWithoutExtension(sourceRecord.Name), out var newActivity, sourceRecord);
		if (!importSuccess)
			throw new Exception("Error importing project");

		// Returns the record id of the activity created in the destination.
		return newActivity.RecordID;
	}
}
