/*
 * Exposes the design editor to an outside caller through one object. It forwards calls to
 * DesignMode, the atom property service, the project context and the activity compactor, and it
 * re-raises DesignMode and page-update events as its own. Atom properties go out as AtomValues
 * snapshots and come in as AtomValueChanges batches. Two flags, set around tool changes and
 * property writes, mute the matching outgoing events while this object is itself causing them. The
 * constructor subscribes to the sources, and Dispose detaches from them and drops all subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataManager;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Settings;
using ProjectSys;

namespace PelteMex.Rubicon.Design
{
	/// <summary>
	/// Holds one property of an atom with its name, value and type; Data is optional and stays null
	/// unless it is given.
	/// </summary>
	public class AtomPropertyValue
	{
		public AtomPropertyValue() { }

		public AtomPropertyValue(string name, object value, AtomPropertyType type, object data = null)
		{
			this.Name = name;
			this.Value = value;
			this.Type = type;
			this.Data = data;
		}
		
		public string Name { get; set; }

		public object Value { get; set; }

		public object Data { get; set; }
		
		public AtomPropertyType Type { get; set; }
	}
	
	/// <summary>
	/// Holds a batch of property changes for one atom, identified by id, in the form SetAtomValues
	/// takes.
	/// </summary>
	public class AtomValueChanges 
	{
		public string AtomId { get; set; }
		public List<AtomPropertyValue> Changes { get; set; }
	}

	/// <summary>
	/// Holds a snapshot of one atom's property values as the property service produces it.
	/// </summary>
	public class AtomValues
	{
		public string AtomId { get; set; }
		public string Type { get; set; }
		public string FriendlyObjectName { get; set; }
		public List<AtomPropertyValue> PropertyValues { get; set; }
	}

	public class ObjectNameValidationResponse
	{
		/// <summary>
		/// Every response starts as a pass; only the failure branches in IsValidObjectName change
		/// it.
		/// </summary>
		public ObjectNameValidationResponse()
		{
			this.Success = true;
			this.ResponseRequired = false;
		}

		public bool Success { get; set; }

		public bool ResponseRequired { get; set; }

		public ObjectNameErrorType Error { get; set; }
	}

	[RubiconObjectProxyable]
	public sealed class DesignerInterface : IDisposable
	{
		public event Action<DesignToolType> DesignToolChanged;
		public event Action SelectedAtomsChangedStarted;
		public event Action<AtomValues[]> SelectedAtomsChanged; 
		public event Action PageUpdated;
		public event Action EditActionsSelected;
		public event Action<DesignToolType> AtomAdded;
		public event Action<string, string> EditSymbolSelected;
		public event CurrentZoomChangedEventHandler CurrentZoomChanged;

		private readonly IAppMngr _appMngr;
		private readonly IActivityCompactor _activityCompactor;
		private readonly Func<PagePrintManager> _printManagerFactory;
		private readonly DesignMode _designMode;
		private readonly IAtomPropertyService _atomPropertyService;

		/// <summary>
		/// True only while SetCurrentTool assigns the tool, so a DesignToolChanged raised from
		/// inside that assignment is not echoed back to the caller who made the change.
		/// </summary>
		private bool _isChangingTool;
		/// <summary>
		/// Stays set for the whole of SetAtomValues, including its await, so selection changes
		/// raised while properties are being written are not forwarded.
		/// </summary>
		private bool _isChangingAtomProperties;
		private readonly MpsContext _projectContext;
		private readonly Atoms.IAtomLookup _atomLookup;

		public DesignerInterface(DesignMode designMode,
			IAtomPropertyService atomPropertyService,
			IAppMngr appMngr,
			IActivityCompactor activityCompactor,
			Func<PagePrintManager> printManagerFactory,
			MpsContext projectContext,
			Atoms.IAtomLookup atomLookup
		)
		{
			_appMngr = appMngr;
			_activityCompactor = activityCompactor;
			_printManagerFactory = printManagerFactory;
			_designMode = designMode;
			_atomPropertyService = atomPropertyService;
			_projectContext = projectContext;
			_atomLookup = atomLookup;

			_designMode.DesignToolChanged += OnDesignToolChanged;
			_designMode.SelectionListChanged += OnSelectedAtomsChanged;
			_designMode.EditActionsSelected += OnEditActionsSelected;
			_designMode.EditSymbolSelected += OnEditSymbolSelected;
			_designMode.AtomAdded += OnAtomAdded;
			_designMode.CurrentZoomChanged += OnCurrentZoomChanged;

			_appMngr.AppUI.OnPageUpdated += OnPageUpdated;
		}

		public PagePrintManager GetPrintManager()
		{
			return _printManagerFactory.Invoke();
		}

		public DesignToolType GetCurrentTool()
		{
			return _designMode.CurrentTool;
		}

		/// <summary>
		/// The finally block clears the flag even if the assignment throws, so later tool changes
		/// are still reported.
		/// </summary>
		public void SetCurrentTool(DesignToolType designToolType)
		{
			_isChangingTool = true;
			try
			{
				_designMode.CurrentTool = designToolType;
			}
			finally
			{
				_isChangingTool = false;
			}
		}
		
		private void OnDesignToolChanged(object sender, DesignMode.DesignToolChangedEventArgs args)
		{
			if (_isChangingTool)
			{
				return;
			}
			
			DesignToolChanged?.Invoke(args.CurrentTool);
		}

		private void OnPageUpdated()
		{
			PageUpdated?.Invoke();
		}

		private void OnEditActionsSelected()
		{
			EditActionsSelected?.Invoke();
		}

		private void OnAtomAdded(DesignToolType atomType)
		{
			AtomAdded?.Invoke(atomType);
		}

		private void OnEditSymbolSelected(object sender, (string, string) args)
		{
			EditSymbolSelected?.Invoke(args.Item1, args.Item2);
		}

		public AtomValues GetAtom(string atomId)
		{
			return _atomPropertyService.GetAtomPropertyValues(atomId);
		}

		public string GetAtomTextPlain(string atomId)
		{
			// Returns null when no atom has the given id.
			return _atomLookup.FindAtomById(atomId)?.GetText(GetTextType.Plain, false, false, false);
		}

		/// <summary>
		/// Returns null, not an empty array, when DesignMode has no selection list. Atoms for which
		/// the property service returns null are dropped, so the array can be shorter than the
		/// selection.
		/// </summary>
		public AtomValues[] GetSelectedAtoms()
		{
			DesignSelectionList synchronizedList = _designMode.SelectionList;
			if (synchronizedList == null)
			{
				return null;
			}

			return synchronizedList
				.Select(l => _atomPropertyService.GetAtomPropertyValues(l.Atom.UniqueId))
				.Where(a => a != null)
				.ToArray();
		}

		/// <summary>
		/// Finishes any open in-place edit before writing, writes all changes, and hands the
		/// changed atoms and the undo type to DesignMode. It then re-reads each requested atom id,
		/// so the result lines up with values by position and its entries are not filtered for
		/// null.
		/// </summary>
		public async Task<AtomValues[]> SetAtomValues(AtomValueChanges[] values,
			Common.Refactor.WinControls.PropertyUndoType undoType = Common.Refactor.WinControls.PropertyUndoType.Auto)
		{
			_isChangingAtomProperties = true;


			try
			{
				_designMode.CompleteOpenEditInPlace(true);
				var atoms = await _atomPropertyService.SetAtomPropertyValues(values);
				_designMode.OnPropertyChange(atoms, undoType);
				return values
					.Select(v => _atomPropertyService.GetAtomPropertyValues(v.AtomId))
					.ToArray();
			}
			finally
			{
				_isChangingAtomProperties = false;
			}
		}

		public bool HasUnsavedChanges()
		{
			return _designMode.HasUnsavedChanges();
		}

		public void SaveOpenPages()
		{
			_designMode.SaveOpenPages();
			// Compaction runs after the save, and only when the compactor reports that it is
			// needed.
			CompactFileIfNeeded();
		}

		public Size? GetCurrentPageSize()
		{
			return _designMode.GetCurrentPageSize();
		}

		public void ResizeCurrentPage(Size newSize)
		{
			_designMode.ResizeCurrentPage(newSize);
		}

		public Size? GetActivityDefaultPageSize()
		{
			// The stored value has the form WidthxHeight, so "800x600" gives 800 by 600. A missing
			// root project, an empty value, a part count other than two or a non-integer part all
			// give null.
			string size = _projectContext.RootProject?.Properties[ContentPropertyList.Type.DefaultPageSize];
			if (string.IsNullOrEmpty(size))
			{
				return null;
			}

			string[] sizeParts = size.Split('x');
			if (sizeParts.Length == 2 && int.TryParse(sizeParts[0], out int width) &&
			    int.TryParse(sizeParts[1], out int height))
			{
				return new Size(width, height);
			}

			return null;
		}

		public void SetActivityDefaultPageSize(Size size)
		{
			var project = _projectContext.RootProject;
			if (project == null)
			{
				return;
			}

			// The size is written in the same WidthxHeight form that GetActivityDefaultPageSize
			// parses, and the project is saved straight away.
			project.Properties[ContentPropertyList.Type.DefaultPageSize] = $"{size.Width}x{size.Height}";
			project.Save();
		}

		public bool Undo()
		{
			return _designMode.Undo();
		}

		public bool Redo()
		{
			return _designMode.Redo();
		}

		public void ZoomIn()
		{
			_designMode.OnMenuZoomIn();
		}

		public void ZoomOut()
		{
			_designMode.OnMenuZoomOut();
		}

		public void SetZoom(float zoom)
		{
			_designMode.Zoom(zoom);
		}

		public void AddTab()
		{
			_designMode.AddTab();
		}

		public void RemoveTab()
		{
			_designMode.RemoveTab();
		}

		/// <summary>
		/// Checks file-name syntax first and then uniqueness in the current main window; only a
		/// duplicate name sets ResponseRequired.
		/// </summary>
		public ObjectNameValidationResponse IsValidObjectName(string name)
		{
			ObjectNameValidationResponse response = new ObjectNameValidationResponse();

			if (!NameValidator.NameIsValid(NameValidator.Type.File, name))
			{
				response.Success = false;

				// True only for a non-null, non-empty string, so both null and empty names are
				// reported as Blank.
				if (name is { Length: > 0 })
				{
					response.Error = ObjectNameErrorType.Invalid;
				}
				else
				{
					response.Error = ObjectNameErrorType.Blank;
				}
			}
			else if (!_appMngr.AppUI.CurrentWindow.MainWindow.IsValidName(name))
			{
				response.Success = false;
				response.ResponseRequired = true;
				response.Error = ObjectNameErrorType.Duplicate;
			}
			
			return response;
		}

		public void CompactFileIfNeeded()
		{
			if (_activityCompactor.ShouldCompact())
			{
				_activityCompactor.CompactFile();
			}
		}

		private void OnSelectedAtomsChanged(string[] uniqueIds)
		{
			// The handlers are copied to locals so that a handler removed on another thread
			// between the check and the call cannot lead to a call on null.
			var atomsChangedStartedCallback = SelectedAtomsChangedStarted;
			var atomsChangedCallback = SelectedAtomsChanged;
			// When SelectedAtomsChanged has no subscriber, SelectedAtomsChangedStarted is not
			// raised either.
			if (_isChangingAtomProperties || atomsChangedCallback == null)
			{
				return;
			}
			
			atomsChangedStartedCallback?.Invoke();
			// Unlike GetSelectedAtoms, each id goes through GetAtom without filtering, so the
			// array keeps one entry per id.
			atomsChangedCallback.Invoke(uniqueIds.Select(GetAtom).ToArray());
		}

		private void OnCurrentZoomChanged(float currentZoom)
		{
			CurrentZoomChanged?.Invoke(currentZoom);
		}
		
		/// <summary>
		/// Returns the path unchanged when the media manager already has a record under it, and an
		/// embedded link created from it when it names an existing file. Otherwise it returns an
		/// empty string, which includes the cases of a null path or no media manager.
		/// </summary>
		public string AddMedia(string filePath)
		{
			var data = "";
			var mediaCacheManagers = _projectContext.MediaManager;
			if (filePath != null)
			{
				var oldFilePathData = filePath;
				if (mediaCacheManagers != null)
				{
					//check if the data is a file that's already in the project
					MediaDataRecord mpsMediaCacheRecord = mediaCacheManagers.GetRecordByRefName(oldFilePathData, out _);
					var alreadyFilePath = mpsMediaCacheRecord != null;
					if (alreadyFilePath)
					{
						data = oldFilePathData;
					}
					else
					{
						//file that is not in the project
						if (File.Exists(oldFilePathData))
						{
							data = mediaCacheManagers.CreateEmbeddedLink(oldFilePathData, null, EmbeddingLinkCreateOptions.None);
						}
					}
				}
			}

			return data;
		}

		public void AlignAtom(AlignmentType alignmentType)
		{
			_designMode.AlignAtom(alignmentType);
		}

		public void SuspendSelectionEvents()
		{
			_designMode.SelectionListChanged -= OnSelectedAtomsChanged;
		}

		public void ResumeSelectionEvents()
		{
			// Removing the handler first stops it being attached twice when Resume is called
			// without a prior Suspend, because removing an absent handler does nothing.
			_designMode.SelectionListChanged -= OnSelectedAtomsChanged;
			_designMode.SelectionListChanged += OnSelectedAtomsChanged;
		}
		
		public void Dispose()
		{	
			_designMode.DesignToolChanged -=OnDesignToolChanged;
			_designMode.SelectionListChanged -=OnSelectedAtomsChanged;
			_designMode.EditActionsSelected -= OnEditActionsSelected;
			_designMode.EditSymbolSelected -= OnEditSymbolSelected;
			_designMode.AtomAdded -= OnAtomAdded;
			_designMode.CurrentZoomChanged -= OnCurrentZoomChanged;

			_appMngr.AppUI.OnPageUpdated -= OnPageUpdated;
            
            // Clearing the events releases every outside subscriber, so this object no longer
            // keeps them reachable.
            DesignToolChanged = null;
            SelectedAtomsChangedStarted = null;
            SelectedAtomsChanged = null;
            PageUpdated = null;
            EditActionsSelected = null;
            AtomAdded = null;
            EditSymbolSelected = null;
            CurrentZoomChanged = null;
		}
	}
}
