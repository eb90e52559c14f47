/*
 * Keeps the pages opened in Design mode by page id, each paired with its own undo stack, so
 * returning to a page reuses the same Page and history. Adding an entry raises
 * UndoRedoStackCreated, and removing one raises UndoRedoStackRemoved and then disposes the page,
 * so listeners can attach and detach. Deleted pages are found by a null PageRecord during lookup
 * or by a project record that is no longer an MpsPage during cleanup.
 */
using PelteMex.Atom;
using ProjectSys;
using PelteMex.AppManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.Rubicon.AppManager;

public sealed class OpenPageManager : IDisposable
{
    private readonly Dictionary<int, PageState> _openPages = new Dictionary<int, PageState>();
    private readonly MpsManager _projectManager;

    public event Action<UndoRedoStack> UndoRedoStackCreated;
    public event Action<UndoRedoStack> UndoRedoStackRemoved;

    public OpenPageManager(MpsManager projectManager)
    {
        _projectManager = projectManager;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that is not tracked.
    /// </summary>
    public UndoRedoStack GetPageUndoStack(int pageId)
    {
        var pageState = _openPages[pageId];
        return pageState.UndoStack;
    }

    /// <summary>
    /// Design mode reuses a tracked page or opens and tracks a new one; other modes let the window
    /// open the page without tracking it.
    /// </summary>
    public Page OpenPage(MainWindow mainWindow, int pageId)
    {
        Page page;
        if (mainWindow.Mode == ApplicationMode.Design)
        {
            page = FindOpenPage(pageId);
            if (page == null)
            {
                page = Page.OpenPage(mainWindow, pageId);
                TrackPage(mainWindow.Mode, page);
            }
        }
        else
        {
            page = mainWindow.PageOpen(pageId);
        }
        return page;
    }

    /// <summary>
    /// A tracked page whose PageRecord is null counts as deleted: it is removed and disposed, and
    /// null is returned.
    /// </summary>
    public Page FindOpenPage(int pageId)
    {
        if (_openPages.TryGetValue(pageId, out var pageState))
        {
            // Handle deleted pages
            if (pageState.Page.PageRecord != null)
            {
                return pageState.Page;
            }
            else
            {
                RemovePage(pageId, pageState);
            }
        }
        return null;
    }

    /// <summary>
    /// Only non-null Design-mode pages not yet tracked are added, so a repeated call keeps the
    /// existing undo stack.
    /// </summary>
    public void TrackPage(ApplicationMode mode, Page newPage)
    {
        if (mode == ApplicationMode.Design
            && newPage != null 
            && !_openPages.ContainsKey(newPage.PageId))
        {
            var pageState = new PageState(newPage);
            _openPages.Add(newPage.PageId, pageState);
            UndoRedoStackCreated?.Invoke(pageState.UndoStack);
        }
    }

    public IEnumerable<Page> GetOpenPages()
    {
        // Deleted pages are filtered out here but stay tracked; the query runs when enumerated.
        return _openPages.Values.Select(x => x.Page).Where(p => p.PageRecord != null);
    }

    /// <summary>
    /// Drops each tracked page whose id no longer resolves to an MpsPage in the project.
    /// </summary>
    public void CleanupDeletedPages()
    {
        foreach (var (pageId, pageState) in _openPages)
        {
            if (_projectManager.GetRecord(pageId) is not MpsPage)
            {
                RemovePage(pageId, pageState);
            }
        }
    }

    public void Clear(bool disposeOpenPages)
    {
        foreach (var (pageId, pageState) in _openPages)
        {
            // isClearing skips per-entry removal; the whole dictionary is emptied after the loop.
            RemovePage(pageId, pageState, isClearing: true);
        }
        _openPages.Clear();
    }

    private void RemovePage(int pageId, PageState pageState, bool isClearing = false)
    {
        if (!isClearing)
            _openPages.Remove(pageId);

        UndoRedoStackRemoved?.Invoke(pageState.UndoStack);
        pageState.Page.Dispose();
    }

    public void Dispose()
    {
        Clear(disposeOpenPages: true);
    }

    /// <summary>
    /// Each tracked page gets a new, empty undo stack when it starts being tracked.
    /// </summary>
    private sealed class PageState
    {
        public PageState(Page page)
        {
            Page = page;
            UndoStack = new UndoRedoStack();
        }

        public Page Page { get; }
        public UndoRedoStack UndoStack { get; }
    }
}
