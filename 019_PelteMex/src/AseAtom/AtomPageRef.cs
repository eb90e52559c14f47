/*
 * Wraps page, popup, activity and project navigation into static script actions, each tagged with
 * ActionAttr and, for its parameters, ActionParam description keys. Almost every action forwards
 * to context.MainWindow or its ProjectContext, so the class keeps no state of its own beyond the
 * page held by an instance. The overloads of OpenPopup, ResetPage, ResetActivity and ResetProject
 * all narrow to one underlying call with different defaults filled in. Navigation that replaces
 * what is shown (OpenPage, OpenActivity) stops running scripts first. GetActivityContents,
 * GetActivityVariables and the page-history getters turn project data into script tables and
 * lists.
 */
using PelteMex.Atom;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Core;
using DataManager;
using ProjectSys;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// The class-level attribute carries only a description key and the PagePopup category; the
	/// individual actions below carry their own flags.
	/// </summary>
	[ActionAttr(null, "this_DescriptionKey", ActionCategory.PagePopup)]
    public class AtomPageRef : AtomRef
    {
        /// <summary>
        /// Holds the same Page passed to the base constructor, typed as Page so callers need no
        /// cast from the base atom reference.
        /// </summary>
        public Page _page;

        public AtomPageRef(Page page) : base(page)
        {
            _page = page;
        }

        /// <summary>
        /// Returns null rather than throwing when the atom is not a Page, so callers must check the
        /// result before using it.
        /// </summary>
        static public AtomPageRef CreateFromAtom(Atom.Atom atom)
        {
            if (atom is not Page page) { return null; }
            return new AtomPageRef(page);
        }

        /// <summary>
        /// Selects which records GetActivityContents reports; All is matched on its own, without
        /// any check of the record's type ID.
        /// </summary>
        public enum ActivityContentsType { Page, Folder, All };

        //==================
        //PrivateMethods
        //==================
        #region private methods
        static private void StopAllOtherScripts(AtomContext context)
        {
            // Stops every script in the current project context, including the one that called the
            // action, so work started from the old page cannot keep running against the new one.
            context.MainWindow.ProjectContext.StopAll(context);
        }

        /// <summary>
        /// Common end point for all OpenPopup overloads; the modal argument receives each
        /// overload's openExclusively value, or false where the overload has none.
        /// </summary>
        static private void PopupOpen(AtomContext context, string pagePath, Point offset, HorizontalJust hJust, VerticalJust vJust, bool modal, Color overlayColor)
        {
            context.MainWindow.PopupOpen(pagePath, offset, hJust, vJust, modal, overlayColor);
        }
        #endregion //private methods

        //=====================
        //OpenPopup, OpenPage - Tree navigation
        //=====================
		[ActionAttr(ActionFlags.Default | ActionFlags.Rubicon, "OpenPage_DescriptionKey")]
		static public void OpenPage(AtomContext context, [ActionParam(ActionParamType.Page, "OpenPage_pageName_desc")] string pageName)
		{
			// Drawing stays suspended while scripts stop and the new page loads, and resumes when
			// the using block disposes the handle, so the intermediate state is not painted.
			using (context.MainWindow.DoSuspendDrawing(true))
			{
				// Scripts are stopped before PageOpen so that nothing from the old page runs while
				// the new page is being set up.
				StopAllOtherScripts(context);
				context.MainWindow.PageOpen(pageName);
			}
		}

		[ActionAttr(ActionFlags.Default, "ResetPage0_DescriptionKey")]
		static public void ResetPage(AtomContext context)
		{
			using (context.MainWindow.DoSuspendDrawing(true))
			{
				// The false argument is passed straight to ResetCurrentPage; Invalidate then
				// repaints the reset page once drawing resumes at the end of the using block.
				context.MainWindow.ResetCurrentPage(false);
				context.MainWindow.Invalidate();
			}
		}

		[ActionAttr(ActionFlags.Default, "ResetPage2_DescriptionKey")]
		static public void ResetPage(AtomContext context, [ActionParam(ActionParamType.Page, "ResetPage2_pageName_desc")] string pageName, [ActionParam(ActionParamType.Bool, "ResetPage2_resetSavedVars_desc")] bool resetSavedVars)
		{
			using (context.MainWindow.DoSuspendDrawing(true))
			{
				// Unlike the parameterless overload, this one names the page and lets the script
				// choose whether saved variables are reset too.
				context.MainWindow.ResetPage(pageName, resetSavedVars);
				context.MainWindow.Invalidate();
			}
		}

		[ActionAttr(ActionFlags.Rubicon, "OpenPopup1_DescriptionKey")]
		static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName)
		{
			// An empty Point is (0,0), so with Center/Center justification the popup opens centred
			// with no offset, non-exclusive, over the default overlay colour.
			PopupOpen(context, pageName, new Point(), HorizontalJust.Center, VerticalJust.Center, false, Page.DefaultPopupOverlayColor);
		}

        [ActionAttr(null, "OpenPopup2_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")]  string pageName,
                                                          [ActionParam(ActionParamType.Bool, "OpenPopup_openExclusively_desc")] bool openExclusively)
        {
            PopupOpen(context, pageName, new Point(), HorizontalJust.Center, VerticalJust.Center, openExclusively, Page.DefaultPopupOverlayColor);
        }

        [ActionAttr(null, "OpenPopup3_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName,
                                                          [ActionParam("OpenPopup_xPos_desc")] int xPos, [ActionParam("OpenPopup_yPos_desc")] int yPos)
        {
            // Left/Top justification makes the given point the popup's top-left corner; for
            // example xPos 100, yPos 50 places that corner at (100,50).
            PopupOpen(context, pageName, new Point(xPos, yPos), HorizontalJust.Left, VerticalJust.Top, false, Page.DefaultPopupOverlayColor);
        }

        [ActionAttr(null, "OpenPopup4_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName, [ActionParam(ActionParamType.Bool, "OpenPopup_openExclusively_desc")] bool openExclusively,
                                                          [ActionParam("OpenPopup_xPos_desc")] int xPos, [ActionParam("OpenPopup_yPos_desc")] int yPos)
        {
            PopupOpen(context, pageName, new Point(xPos, yPos), HorizontalJust.Left, VerticalJust.Top, openExclusively, Page.DefaultPopupOverlayColor);
        }

        [ActionAttr(null, "OpenPopup5_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName,
                                                          [ActionParam("OpenPopup_xOffset_desc")] int xOffset, [ActionParam("OpenPopup_yOffset_desc")] int yOffset,
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_hJust_desc")] HorizontalJust hJust, 
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_vJust_desc")] VerticalJust vJust)
        {
            // Here the point is an offset relative to the chosen justification, so hJust Right
            // with xOffset -10 shifts a right-aligned popup 10 units left.
            PopupOpen(context, pageName, new Point(xOffset, yOffset), hJust, vJust, false, Page.DefaultPopupOverlayColor);
        }

        [ActionAttr(null, "OpenPopup6_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName, [ActionParam(ActionParamType.Bool, "OpenPopup_openExclusively_desc")] bool openExclusively,
                                                          [ActionParam("OpenPopup_xOffset_desc")] int xOffset, [ActionParam("OpenPopup_yOffset_desc")] int yOffset,
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_hJust_desc")] HorizontalJust hJust,
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_vJust_desc")] VerticalJust vJust)
        {
            PopupOpen(context, pageName, new Point(xOffset, yOffset), hJust, vJust, openExclusively, Page.DefaultPopupOverlayColor);
        }

        [ActionAttr(null, "OpenPopup7_DescriptionKey")]
        static public void OpenPopup(AtomContext context, [ActionParam(ActionParamType.Popup, "OpenPopup_pageName_desc")] string pageName,
                                                          [ActionParam(ActionParamType.Bool, "OpenPopup_openExclusively_desc")] bool openExclusively,
                                                          [ActionParam(ActionParamType.Color, "OpenPopup_overlayColor_desc")] AseColor overlayColor,
                                                          [ActionParam("OpenPopup_xOffset_desc")] int xOffset, [ActionParam("OpenPopup_yOffset_desc")] int yOffset,
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_hJust_desc")] HorizontalJust hJust,
                                                          [ActionParam(ActionParamType.Enum, "OpenPopup_vJust_desc")] VerticalJust vJust)
        {
            // This is the only overload that lets a script pick the overlay colour; the AseColor
            // value is unwrapped to its underlying Color.
            PopupOpen(context, pageName, new Point(xOffset, yOffset), hJust, vJust, openExclusively, overlayColor._color);
        }

        [ActionAttr(null, "OpenActivity_DescriptionKey")]
        static public void OpenActivity(AtomContext context, [ActionParam(ActionParamType.Activity, "OpenActivity_activityName_desc")] string activityName)
        {
            // Scripts are stopped before ProjectOpen, as in OpenPage, but drawing is not suspended
            // here.
            StopAllOtherScripts(context);
            context.MainWindow.ProjectOpen(activityName);
        }

        [ActionAttr(null, "ResetActivity1_DescriptionKey")]
        static public void ResetActivity(AtomContext context, [ActionParam(ActionParamType.Activity, "ResetActivity1_activityName_desc")] string activityName)
        {
            // This short form resets sub-activities but keeps saved variables; use the
            // three-argument overload to control both.
            context.MainWindow.ProjectReset(activityName, true, false);
        }

        [ActionAttr(null, "ResetActivity3_DescriptionKey")]
        static public void ResetActivity(AtomContext context, [ActionParam(ActionParamType.Activity, "ResetActivity3_activityName_desc")] string activityName,
                                                              [ActionParam(ActionParamType.Bool, "ResetActivity3_resetSubActivities_desc")]  bool resetSubActivities,
                                                              [ActionParam(ActionParamType.Bool, "ResetActivity3_resetSavedVars_desc")]  bool resetSavedVars)
        {
            context.MainWindow.ProjectReset(activityName, resetSubActivities, resetSavedVars);
        }

        [ActionAttr(null, "GetActivityContents_DescriptionKey")]
        static public AseTableVar GetActivityContents(AtomContext context, [ActionParam(ActionParamType.Activity, "GetActivityContents_activityName_desc")] string activityName,
                                                                           [ActionParam(ActionParamType.Enum, "GetActivityContents_contentType_desc")] ActivityContentsType contentType)
        {
            // The table always has Name and Type columns, even when the activity cannot be found
            // and no rows are added.
            AseTableVar table = new AseTableVar();
            table.AddColumn("Name");
            table.AddColumn("Type");

            // activityName is resolved relative to the current project context; a name that
            // resolves to nothing yields the empty table.
            MpsProject project = context.MainWindow.ProjectContext.GetProjectRelative(activityName);
            if (project != null)
            {
                foreach (DataRecord dataRec in project)
                {
                    // Because && binds tighter than ||, the condition reads as (1030 and Page) or
                    // (1011 and Folder) or All, so with All every named record is listed whatever
                    // its type ID.
                    if (((dataRec.ObjectTypeID == 1030) && (contentType == ActivityContentsType.Page)) ||
                         ((dataRec.ObjectTypeID == 1011) && (contentType == ActivityContentsType.Folder) || (contentType == ActivityContentsType.All)))
                    {
                        // Records with a null or empty name are skipped for every content type.
                        if (!string.IsNullOrEmpty(dataRec.Name))
                        {
                            List<string> dataRow = new List<string>(2);
                            dataRow.Add(dataRec.Name);
                            // Only ID 1030 is labelled Page; any other ID, including records
                            // admitted by All, is labelled Folder.
                            dataRow.Add(dataRec.ObjectTypeID == 1030 ? "Page" : "Folder");
                            table.AddRow(null, dataRow);
                        }
                    }
                }
            }
            return table;
        }

        [ActionAttr(null, "GetActivityVariables_DescriptionKey")]
        static public AseTableVar GetActivityVariables(AtomContext context, [ActionParam(ActionParamType.Activity, "GetActivityVariables_activityName_desc")] string activityName,
                                                                            [ActionParam(ActionParamType.Bool, "GetActivityVariables_setupOnly_desc")] bool setupOnly)
        {
            // Columns are Name, Value and Prompt; an unknown folder or one without variables
            // returns the table with headers only.
            AseTableVar table = new AseTableVar();
            table.AddColumn("Name");
            table.AddColumn("Value");
            table.AddColumn("Prompt");

            MpsFolder folder = context.MainWindow.ProjectContext.GetFolderRelative(activityName);
            if ((folder != null) && (folder.HasVariables))
            {
                foreach (MpsVariable vitem in folder.VariableStore)
                {
                    // With setupOnly false every variable is included; with it true only variables
                    // carrying the Setup flag are.
                    if ((!setupOnly) || (setupOnly && vitem.HasFlag(MpsVarFlags.Setup)))
                    {
                        // Rows are built from objects rather than strings so CurrentValue is added
                        // without conversion.
                        var dataRow = new List<object>(3);
                        dataRow.Add(vitem.Name);
                        dataRow.Add(vitem.CurrentValue);
                        dataRow.Add(vitem.Prompt);
                        table.AddRow(null, dataRow);
                    }
                }
            }
            return table;
        }

        [ActionAttr(null, "ResetProject0_DescriptionKey")]
        static public void ResetProject(AtomContext context)
        {
            // The root path "\\" resets the whole project, with sub-activities reset and saved
            // variables kept, matching the one-argument ResetActivity.
            context.MainWindow.ProjectReset("\\", true, false);
        }

        [ActionAttr(null, "ResetProject2_DescriptionKey")]
        static public void ResetProject(AtomContext context, [ActionParam(ActionParamType.Bool, "ResetProject2_resetSubActivities_desc")]  bool resetSubActivities,
                                                             [ActionParam(ActionParamType.Bool, "ResetProject2_resetSavedVars_desc")]  bool resetSavedVars)
        {
            // Same root reset as above, but the script decides about sub-activities and saved
            // variables.
            context.MainWindow.ProjectReset("\\", resetSubActivities, resetSavedVars);
        }

        [ActionAttr(null, "SetProjectComplete_DescriptionKey")]
        static public void SetProjectComplete(AtomContext context)
        {
            context.MainWindow.ProjectComplete();
        }

        [ActionAttr(ActionFlags.Rubicon, "ClosePopup_DescriptionKey")]
        static public void ClosePopup(AtomContext context)
        {
			//A popup could contain multiple pages, so we need to locate the page parent.  In case it's still the main page, do not close.
			if (context.ThisObject?._atom != null)
			{
				// PageOf gives the page that contains the calling object, which may be a page
				// nested inside the popup rather than the popup itself.
				Page parent = context.ThisObject._atom.PageOf();
				if ((parent != null) && (parent.OpenAsPopup))
				{
					// Return right after closing so the main window's own ClosePopup does not
					// close a second popup as well.
					parent.Close();
					return;
				}
			}
			// Reached when there is no calling object, it has no page, or its page is not open as
			// a popup; the main window then decides which popup to close.
			context.MainWindow.ClosePopup();
        }

        [ActionAttr(null, "CloseAllPopups_DescriptionKey")]
        static public void CloseAllPopups(AtomContext context)
        {
            context.MainWindow.CloseAllPopups();
        }

        [ActionAttr(null, "SavePage_DescriptionKey")]
        static public void SavePage(AtomContext context)
        {
            // Prefers the page containing the calling object and falls back to the top page when
            // there is none.
            Page page = null;
            if (context.ThisObject?._atom != null)
            {
                page = context.ThisObject._atom.PageOf();
            }
            page ??= context.MainWindow.TopPage;
            if (page != null)
            {
                // The page is marked dirty unconditionally before Save, so it is treated as
                // changed whether or not anything was edited.
                page.IsDirty = true;
                page.Save();
                // Prediction is reset and the UI told about the page only when a page was found
                // and saved; with no page the action does nothing.
                context.MainWindow.ResetPrediction();
                context.MainWindow.AppMngr.AppUI.PageUpdated(page.PageId, true);
            }
        }

        [ActionAttr(null, "SaveAll_DescriptionKey")]
        static public void SaveAll(AtomContext context)
        {
            // Every open page is marked dirty, saved and reported to the UI one after another;
            // prediction is reset once after the loop instead of per page.
            foreach (Page page in context.MainWindow.GetOpenPages())
            {
                page.IsDirty = true;
                page.Save();
                context.MainWindow.AppMngr.AppUI.PageUpdated(page.PageId, true);
            }
            context.MainWindow.ResetPrediction();
        }

        [ActionAttr(null, "ForwardPage_DescriptionKey")]
        static public void ForwardPage(AtomContext context)
        {
            // Moves through page history, unlike NextPage and PreviousPage, which are separate
            // MainWindow calls.
            context.MainWindow.GoForwardPage();
        }

        [ActionAttr(ActionFlags.Rubicon, "BackPage_DescriptionKey")]
        static public void BackPage(AtomContext context)
        {
            context.MainWindow.GoBackPage();
        }

        [ActionAttr(null, "HasForwardPage_DescriptionKey")]
        static public bool HasForwardPage(AtomContext context)
        {
            // Lets a script test before calling ForwardPage; the answer comes straight from the
            // main window.
            return context.MainWindow.HasPageForward();
        }

        [ActionAttr(null, "HasBackPage_DescriptionKey")]
        static public bool HasBackPage(AtomContext context)
        {
            return context.MainWindow.HasPageBack();
        }

        [ActionAttr(null, "GetBackPages_DescriptionKey")]
        static public AseListVar GetBackPages(AtomContext context)
        {
            // Back history as an array of stack items; an empty or missing history gives null, not
            // an empty list.
            var items = context.MainWindow.ProjectContext.GetBackPages();
            if ((items == null) || (items.Length == 0))
                return null;
            AseListVar list = new AseListVar();
            for (int i = 0; i < items.Length; i++)
            {
                // Each entry is cast to PageStackItem to read its PageId, which is then turned
                // into a page path.
                var item = (ProjectSys.MpsContext.PageStackItem)items[i];
                // Script lists are 1-based, so three history items fill elements 1, 2 and 3.
                list.SetElement(i + 1, context.MainWindow.ProjectContext.GetPagePath(item.PageId));
            }

            return list;
        }

        [ActionAttr(null, "GetForwardPages_DescriptionKey")]
        static public AseListVar GetForwardPages(AtomContext context)
        {
            // Same shape as GetBackPages but for forward history, including the null result when
            // it is empty.
            var items = context.MainWindow.ProjectContext.GetForwardPages();
            if ((items == null) || (items.Length == 0))
                return null;
            AseListVar list = new AseListVar();
            for (int i = 0; i < items.Length; i++)
            {
                var item = (ProjectSys.MpsContext.PageStackItem)items[i];
                list.SetElement(i + 1, context.MainWindow.ProjectContext.GetPagePath(item.PageId));
            }

            return list;
        }

        [ActionAttr(ActionFlags.Rubicon, "NextPage_DescriptionKey")]
        static public void NextPage(AtomContext context)
        {
            // NextPage, PreviousPage, FirstPage and LastPage all go to MainWindow; pair NextPage
            // with HasNextPage to avoid moving past the end.
            context.MainWindow.NextPage();
        }

        [ActionAttr(null, "HasNextPage_DescriptionKey")]
        static public bool HasNextPage(AtomContext context)
        {
            // Reports whether NextPage has a page to go to, as decided by the main window.
            return context.MainWindow.HasNextPage();
        }

        [ActionAttr(ActionFlags.Rubicon, "PreviousPage_DescriptionKey")]
        static public void PreviousPage(AtomContext context)
        {
            context.MainWindow.PreviousPage();
        }

        [ActionAttr(null, "HasPreviousPage_DescriptionKey")]
        static public bool HasPreviousPage(AtomContext context)
        {
            // Reports whether PreviousPage has a page to go to, as decided by the main window.
            return context.MainWindow.HasPreviousPage();
        }

        [ActionAttr(null, "FirstPage_DescriptionKey")]
        static public void FirstPage(AtomContext context)
        {
            // FirstPage and LastPage have no matching Has checks here; the main window handles the
            // move on its own.
            context.MainWindow.FirstPage();
        }

        [ActionAttr(null, "LastPage_DescriptionKey")]
        static public void LastPage(AtomContext context)
        {
            context.MainWindow.LastPage();
        }

        [ActionAttr(null, "GetCurrentPage_DescriptionKey")]
        static public AtomPageRef GetCurrentPage(AtomContext context)
        {
            // A fresh wrapper is built on each call, so two calls return separate AtomPageRef
            // objects around the same current page.
            return new AtomPageRef(context.MainWindow.CurrentPage);
        }

        [ActionAttr(null, "GetCurrentPagePath_DescriptionKey")]
        static public string GetCurrentPagePath(AtomContext context)
        {
            // CurrentPage is dereferenced directly, so this needs a current page to exist.
            return context.MainWindow.CurrentPage.GetFullPath();
        }

        [ActionAttr(null, "GetTopPage_DescriptionKey")]
        static public AtomPageRef GetTopPage(AtomContext context)
        {
            // TopPage is the same page SavePage falls back to; it is wrapped in a new AtomPageRef
            // on each call.
            return new AtomPageRef(context.MainWindow.TopPage);
        }
    }
}
