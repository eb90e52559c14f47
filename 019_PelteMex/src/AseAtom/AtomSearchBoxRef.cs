/*
 * Wraps a ThorSearchBox atom for scripted actions. Fill order, folder order, folder display and
 * search source pass straight through to the atom, and its button and folder templates are handed
 * out as generic atom references. The wrapper keeps no state beyond the atom it was built around,
 * so each property read returns the atom's current value. CreateFromAtom wraps an existing search
 * box, while NewVocabularyGrid builds one on the current page.
 */
using System;
using System.Drawing;
using System.Reflection;
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.AseAtom;

[Obfuscation(Exclude = true)]
[ActionAttr(null, "this_DescriptionKey", ActionCategory.SearchBox)]
internal class AtomSearchBoxRef : AtomRef
{
	/// <summary>
	/// Every property and accessor method here reads or writes through this atom; it is also the
	/// atom given to the AtomRef base.
	/// </summary>
	public ThorSearchBox _searchBoxAtom;

	public FillOrder FillOrder
	{
		[ActionAttr(ActionFlags.PowerUser, "SB_GetFillOrder_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		get
		{
			// Read live from the atom, so a change made through any other path shows up here at
			// once.
			return _searchBoxAtom.FillOrder;
		}
		[param: ActionParam(ActionParamType.Enum, "SB_SetFillOrderParam_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		[ActionAttr(ActionFlags.PowerUser, "SB_SetFillOrder_DescriptionKey")]
		set
		{
			_searchBoxAtom.FillOrder = value;
		}
	}

	public FolderOrder FolderOrder
	{
		[ActionAttr(ActionFlags.PowerUser, "SB_GetFolderOrder_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		get
		{
			return _searchBoxAtom.FolderOrder;
		}
		[param: ActionParam(ActionParamType.Enum, "SB_SetFolderOrderParam_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		[ActionAttr(ActionFlags.PowerUser, "SB_SetFolderOrder_DescriptionKey")]
		set
		{
			_searchBoxAtom.FolderOrder = value;
		}
	}

	public bool ShowFolders
	{
		[ActionAttr(ActionFlags.PowerUser, "SB_GetShowFolders_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		get
		{
			return _searchBoxAtom.ShowFolders;
		}
		[param: ActionParam(ActionParamType.Bool, "SB_SetShowFoldersParam_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
		[ActionAttr(ActionFlags.PowerUser, "SB_SetShowFolders_DescriptionKey")]
		set
		{
			_searchBoxAtom.ShowFolders = value;
		}
	}

	public AtomSearchBoxRef(ThorSearchBox searchBox)
		: base(searchBox)
	{
		_searchBoxAtom = searchBox;
	}

	/// <summary>
	/// Gives null for any atom that is not a ThorSearchBox, including a null atom.
	/// </summary>
	public static AtomSearchBoxRef CreateFromAtom(Atom.Atom atom)
	{
		ThorSearchBox searchBox = atom as ThorSearchBox;
		if (searchBox == null)
		{
			return null;
		}
		return new AtomSearchBoxRef(searchBox);
	}

	/// <summary>
	/// Builds a ThorSearchBox in the main window and sets its bounds through BoundingBox after
	/// construction rather than as a constructor argument. It is named and added to the current
	/// page before it is wrapped.
	/// </summary>
	[ActionAttr(ActionFlags.PowerUser, "NewSearchBoxDescription")]
	public static AtomSearchBoxRef NewVocabularyGrid(AtomContext context, string name, AseRectangle rect)
	{
		ThorSearchBox thorSearchBox = new ThorSearchBox(context.MainWindow);
		thorSearchBox.BoundingBox = (Rectangle)rect;
		thorSearchBox.Name = name;
		AddAtomToCurrentPage(context, thorSearchBox);
		return new AtomSearchBoxRef(thorSearchBox);
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_CanGoBack")]
	public bool CanGoBack()
	{
		return false;
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_GoBack")]
	public void GoBack()
	{
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_GetSearchSource")]
	public string GetVocabularySource()
	{
		return _searchBoxAtom.SearchSource;
	}

	/// <summary>
	/// Of the two methods sharing the SB_SetSearchSource description key, this is the one that also
	/// carries ActionFlags.Default.
	/// </summary>
	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.Default | ActionFlags.PowerUser, "SB_SetSearchSource")]
	public void SetSearchSource([ActionParam("SB_SetSearchSource_ValueDescriptionKey")] string value)
	{
		_searchBoxAtom.SearchSource = value;
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_SetSearchSource")]
	public void SetVocabularySource([ActionParam("SB_SetSearchSource_ValueDescriptionKey")] string value, [ActionParam(ActionParamType.Bool, "SB_SetSearchSource_ClearDescriptionKey")] bool clearHistory)
	{
		_searchBoxAtom.SearchSource = value;
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_GetButtonTemplate")]
	public AtomRef GetButtonTemplate()
	{
		// A search box with no button template yields null rather than a wrapper around nothing.
		Atom.Atom buttonTemplate = _searchBoxAtom.ButtonTemplate;
		if (buttonTemplate == null)
		{
			return null;
		}
		// The template goes through AtomContext.AtomWrapper, so the caller receives it as a
		// general AtomRef and not as a fixed subtype.
		return AtomContext.AtomWrapper(buttonTemplate);
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_GetFolderTemplate")]
	public AtomRef GetFolderTemplate()
	{
		// Same pattern as the button template: null when none is set, otherwise a wrapper built by
		// AtomContext.AtomWrapper.
		Atom.Atom folderTemplate = _searchBoxAtom.FolderTemplate;
		if (folderTemplate == null)
		{
			return null;
		}
		return AtomContext.AtomWrapper(folderTemplate);
	}

	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SB_PageUp")]
	public void VocabularyPageUp()
	{
	}

	[ActionAttr(ActionFlags.PowerUser, "SB_PageDown")]
	[ActionParam(ActionParamType.ScreenObject, "SB_object_desc")]
	public void VocabularyPageDown()
	{
	}
}
