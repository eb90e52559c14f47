/*
 * Wraps tab-control and tab atoms in reference objects that scripted actions work on, exposing the
 * active tab, tab size, and each tab's label, symbol, layout and visibility. Every tab position a
 * script passes is a 1-based double: it is truncated to int and shifted down by one before it
 * reaches the TabControl, and CurrentTab shifts the active index back up when read. Per-tab
 * operations fetch the Tab through GetTab and, when no tab comes back, do nothing or return null
 * or a default. Setters that change what a tab shows then invalidate the control. CreateFromAtom
 * wraps an existing atom, while NewTabControl builds a new control on the current page.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.AseAtom;

[ActionAttr(null, "tabRef_DescriptionKey", ActionCategory.TabControl)]
public class AtomTabRef : AtomRef
{
	/// <summary>
	/// The wrapped tab, also handed to the AtomRef base.
	/// </summary>
	public Tab _tab;

	public AtomTabRef(Tab tab)
		: base(tab)
	{
		_tab = tab;
	}
}
[ActionAttr(null, "this_DescriptionKey", ActionCategory.TabControl)]
public class AtomTabControlRef : AtomRef
{
	public TabControl _tabControl;

	/// <summary>
	/// Exposed as 1-based: when the control's active index is 0 this reads 1, and setting 3.0
	/// activates index 2.
	/// </summary>
	public double CurrentTab
	{
		[ActionAttr(null, "GetCurrentTab_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetCurrentTab_object_desc")]
		get
		{
			return _tabControl.GetActiveTabIndex() + 1;
		}
		[param: ActionParam("SetCurrentTab_value_desc")]
		[ActionParam(ActionParamType.ScreenObject, "SetCurrentTab_object_desc")]
		[ActionAttr(null, "SetCurrentTab_DescriptionKey")]
		set
		{
			// The cast truncates toward zero before the shift, so 2.7 selects index 1, the same as
			// 2.
			_tabControl.SetActiveTab((int)value - 1);
		}
	}

	/// <summary>
	/// The control stores sizes as ints, so the setter drops the fractional part: 120.9 becomes
	/// 120.
	/// </summary>
	public double TabWidth
	{
		[ActionAttr(null, "GetTabWidth_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetTabWidth_object_desc")]
		get
		{
			return _tabControl.TabWidth;
		}
		[param: ActionParam("SetTabWidth_value_desc")]
		[ActionParam(ActionParamType.ScreenObject, "SetTabWidth_object_desc")]
		[ActionAttr(null, "SetTabWidth_DescriptionKey")]
		set
		{
			double width = value;
			_tabControl.TabWidth = (int)width;
		}
	}

	public double TabHeight
	{
		[ActionAttr(null, "GetTabHeight_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "GetTabHeight_object_desc")]
		get
		{
			return _tabControl.TabHeight;
		}
		[param: ActionParam("SetTabHeight_value_desc")]
		[ActionParam(ActionParamType.ScreenObject, "SetTabHeight_object_desc")]
		[ActionAttr(null, "SetTabHeight_DescriptionKey")]
		set
		{
			double height = value;
			_tabControl.TabHeight = (int)height;
		}
	}

	public AtomTabControlRef(TabControl tabControl)
		: base(tabControl)
	{
		_tabControl = tabControl;
	}

	/// <summary>
	/// A null atom, or one that is not a TabControl, gives null rather than an exception.
	/// </summary>
	public static AtomTabControlRef CreateFromAtom(Atom.Atom atom)
	{
		TabControl tabControl = atom as TabControl;
		if (tabControl == null)
		{
			return null;
		}
		return new AtomTabControlRef(tabControl);
	}

	/// <summary>
	/// Creates the control in the main window at the given rectangle and names it. It gets a single
	/// tab labelled "New Tab" and is placed on the current page before it is wrapped.
	/// </summary>
	[ActionAttr(null, "NewTabControl_DescriptionKey")]
	public static AtomTabControlRef NewTabControl(AtomContext context, [ActionParam("NewTabControl_name_desc")] string name, [ActionParam("NewTabControl_rect_desc")] AseRectangle rect)
	{
		TabControl tabControl = new TabControl(context.MainWindow, (Rectangle)rect);
		tabControl.Name = name;
		tabControl.TabPageCollection.Add("New Tab");
		AddAtomToCurrentPage(context, tabControl);
		return new AtomTabControlRef(tabControl);
	}

	[ActionParam(ActionParamType.ScreenObject, "AddTab_object_desc")]
	[ActionAttr(null, "AddTab_DescriptionKey")]
	public void AddTab([ActionParam(ActionParamType.RichText, "SetTabLabel_label_desc")] string label)
	{
		_tabControl.TabPageCollection.Add(label);
	}

	[ActionParam(ActionParamType.ScreenObject, "InsertTab_object_desc")]
	[ActionAttr(null, "InsertTab_DescriptionKey")]
	public void InsertTab([ActionParam("InsertTab_tabIndex_desc")] double tabIndex, [ActionParam(ActionParamType.RichText, "SetTabLabel_label_desc")] string label)
	{
		// Position 1 inserts at collection index 0, making the new tab the first one.
		_tabControl.TabPageCollection.Insert((int)tabIndex - 1, label);
	}

	[ActionParam(ActionParamType.ScreenObject, "RemoveTab_object_desc")]
	[ActionAttr(null, "RemoveTab_DescriptionKey")]
	public void RemoveTab([ActionParam("RemoveTab_tabIndex_desc")] double tabIndex)
	{
		// Positions count the same way as CurrentTab, so RemoveTab(1) removes the first tab.
		_tabControl.TabPageCollection.RemoveAt((int)tabIndex - 1);
	}

	/// <summary>
	/// Returns a wrapper for the tab at the 1-based position, or null when the control gives back
	/// no tab.
	/// </summary>
	[ActionParam(ActionParamType.ScreenObject, "GetTab_object_desc")]
	[ActionAttr(null, "GetTab_DescriptionKey")]
	public AtomTabRef GetTab([ActionParam("GetTab_tabIndex_desc")] double tabIndex)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab == null)
		{
			return null;
		}
		return new AtomTabRef(tab);
	}

	[ActionParam(ActionParamType.ScreenObject, "GetTabLabel_object_desc")]
	[ActionAttr(null, "GetTabLabel_DescriptionKey")]
	public string GetTabLabel([ActionParam("GetTabLabel_tabIndex_desc")] double tabIndex)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null)
		{
			// The label is the text of the tab's SmartSymbol; null from this method means no tab
			// was found.
			return tab.SmartSymbol.Text;
		}
		return null;
	}

	[ActionAttr(null, "SetTabLabel_DescriptionKey")]
	[ActionParam(ActionParamType.ScreenObject, "SetTabLabel_object_desc")]
	public void SetTabLabel([ActionParam("SetTabLabel_tabIndex_desc")] double tabIndex, [ActionParam(ActionParamType.RichText, "SetTabLabel_label_desc")] string label)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null)
		{
			tab.SmartSymbol.Text = label;
			// Invalidate marks the control for redraw so the new label appears.
			_tabControl.Invalidate();
		}
	}

	[ActionParam(ActionParamType.ScreenObject, "SetTabSymbol_object_desc")]
	[ActionAttr(null, "SetTabSymbol_DescriptionKey")]
	public void SetTabSymbol([ActionParam("SetTabSymbol_tabIndex_desc")] double tabIndex, [ActionParam(ActionParamType.Symbol, "SetTabSymbol_symId_desc")] string symbolId)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null)
		{
			// The reference is replaced rather than edited, so each call installs a fresh
			// SymbolReference built from the id alone.
			tab.SmartSymbol.SymbolRef = new SymbolReference(symbolId);
			_tabControl.Invalidate();
		}
	}

	[ActionParam(ActionParamType.ScreenObject, "GetTabSymbol_object_desc")]
	[ActionAttr(null, "GetTabSymbol_DescriptionKey")]
	public string GetTabSymbol([ActionParam("GetTabSymbol_tabIndex_desc")] double tabIndex)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null)
		{
			// Null comes back both for a missing tab and for a tab whose symbol has no reference
			// set.
			SymbolReference symbolRef = tab.SmartSymbol.SymbolRef;
			if (symbolRef != null)
			{
				return symbolRef.Identifier;
			}
		}
		return null;
	}

	[ActionParam(ActionParamType.ScreenObject, "SetTabSymbolLayout_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SetTabSymbolLayout_DescriptionKey")]
	public void SetTabSymbolLayout([ActionParam("SetTabSymbolLayout_tabIndex_desc")] double tabIndex, [ActionParam(ActionParamType.Enum, "SetTabSymbolLayout_value_desc")] SmartSymLayout value)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		// Both the tab and its SmartSymbol must exist; otherwise the call changes nothing.
		if (tab != null && tab.SmartSymbol != null)
		{
			tab.SmartSymbol.SymbolLayout = value;
			_tabControl.Invalidate();
		}
	}

	[ActionParam(ActionParamType.ScreenObject, "GetTabSymbolLayout_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "GetTabSymbolLayout_DescriptionKey")]
	public SmartSymLayout GetTabSymbolLayout([ActionParam("GetTabSymbolLayout_tabIndex_desc")] double tabIndex)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null && tab.SmartSymbol != null)
		{
			return tab.SmartSymbol.SymbolLayout;
		}
		// Fallback for a missing tab or symbol. Callers cannot tell it apart from a tab that is
		// really set to LabelOnlyCenter.
		return SmartSymLayout.LabelOnlyCenter;
	}

	[ActionParam(ActionParamType.ScreenObject, "SetTabHidden_object_desc")]
	[ActionAttr(ActionFlags.PowerUser, "SetTabHidden_DescriptionKey")]
	public void SetTabHidden([ActionParam("SetTabHidden_tabIndex_desc")] double tabIndex, [ActionParam(ActionParamType.Bool, "SetTabHidden_value_desc")] bool value)
	{
		Tab tab = _tabControl.GetTab((int)tabIndex - 1);
		if (tab != null && tab.SmartSymbol != null)
		{
			// Hidden is the inverse of TabVisible. The guard above also requires a SmartSymbol,
			// even though only TabVisible changes, so a tab without one is left as it is.
			tab.TabVisible = !value;
			_tabControl.Invalidate();
		}
	}

	[ActionAttr(ActionFlags.PowerUser, "GetTabHidden_DescriptionKey")]
	[ActionParam(ActionParamType.ScreenObject, "GetTabHidden_object_desc")]
	public bool GetTabHidden([ActionParam("GetTabHidden_tabIndex_desc")] double tabIndex)
	{
		// A missing tab yields null through the null-conditional, and null == false is false. Only
		// an existing tab with TabVisible false reports hidden.
		return _tabControl.GetTab((int)tabIndex - 1)?.TabVisible == false;
	}
}
