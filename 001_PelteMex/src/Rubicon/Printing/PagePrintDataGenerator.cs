/*
 * Prints project pages, addressed by numeric string ids, through a private MainWindow that the
 * constructor builds with a PrintMainWndHost. To print, it prefers a page already open elsewhere
 * and clones it when the modes match; otherwise it opens a fresh copy in the print window. It then
 * applies the scroll offset and, in Use mode, lets startup scripts run for a bounded time before
 * AtomPrintDataGenerator produces the data. Afterwards it closes every page in the print window
 * and disposes the page it used. Size queries try an open page first and then fall back to the
 * stored page properties.
 */
using System;
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

namespace PelteMex.Rubicon.Printing;

/// <summary>
/// Uses a main window to print.
/// </summary>
[RubiconObjectProxyable]
public class PagePrintDataGenerator : IPagePrintDataGenerator
{
    /// <summary>
    /// Use-mode startup scripts get up to 18 seconds before they are stopped.
    /// </summary>
    private const int UseModeScriptWaitTimeMs = 18000;

    private readonly PagePrintOptions _options;
    private readonly OpenPageManager _openPageManager;
    private readonly AtomPrintDataGenerator _printDataGenerator;
    private readonly MainWindow _printWindow;

    public PagePrintDataGenerator(PagePrintOptions options, ApplicationMode mode, IAppMngr appMngr,
        MpsManager manager, ITextMeasurementService textMeasurementService, OpenPageManager openPageManager,
        AtomPrintDataGenerator printDataGenerator)
    {
        _options = options;
        _openPageManager = openPageManager;
        _printDataGenerator = printDataGenerator;
        var dc = new AtomDC(textMeasurementService);
        _printWindow = new MainWindow(appMngr, new MpsContext(manager, appMngr.ScriptEngine, null),
            new PrintMainWndHost(mode), dc);
    }

    public PrintPageRenderData PrintPage(string pageId)
    {
        // int.Parse throws on an id that is not an integer, and no main window is passed, so only
        // the open page manager can supply a live page.
        return PrintPage(null, int.Parse(pageId), new Point(0, 0));
    }

    public PrintPageRenderData PrintPage(string pageId, PointF offset)
    {
        return PrintPage(null, int.Parse(pageId), offset);
    }

    public Size GetPageSize(string pageId)
    {
        // Size.Empty is returned when the page is neither open nor has loadable properties.
        var page = _openPageManager?.FindOpenPage(int.Parse(pageId));
        if (page != null) return page.Size;
        var meta = Page.LoadPageProperties(_printWindow, int.Parse(pageId));
        return meta?.BoundingBox.Size ?? Size.Empty;
    }

    public Size GetPageContentSize(string pageId)
    {
        var id = int.Parse(pageId);
        var page = _openPageManager?.FindOpenPage(id);
        if (page != null) return LiveContentSize(page);
        var meta = Page.LoadPageProperties(_printWindow, id);
        // Missing properties, or properties reporting no content, both give Size.Empty.
        return meta is { HasContent: true } ? meta.ContentBoundingBox.Size : Size.Empty;
    }

    /// <summary>
    /// Measures from the page origin to the furthest child right and bottom edges, clipped to the
    /// page size: children reaching 300 and 500 on a 400-wide page give a width of 400.
    /// </summary>
    private static Size LiveContentSize(Page page)
    {
        var size = page.Size;
        if (!page.HasChildren) return Size.Empty;
        var width = 0;
        var height = 0;
        foreach (var child in page.Children)
        {
            var rect = child.BoundingBox;
            if (rect.Right > width) width = rect.Right;
            if (rect.Bottom > height) height = rect.Bottom;
        }
        // This also covers children that all lie at or left of, or above, the origin.
        if (width <= 0 || height <= 0) return Size.Empty;
        return new Size(Math.Min(width, size.Width), Math.Min(height, size.Height));
    }

    public Size GetPageSizeLive(string pageId)
    {
        var id = int.Parse(pageId);
        Page page = null;
        // This always opens the page from storage in the print window and ignores pages open
        // elsewhere; the finally block closes it even if PageOpen throws.
        try
        {
            page = _printWindow.PageOpen(id);
            return page?.Size ?? Size.Empty;
        }
        finally
        {
            _printWindow.PageCloseAll(false, false);
            page?.Dispose();
        }
    }

    public PrintPageRenderData PrintPage(MainWindow mainWindow, int pageId, PointF offset)
    {
        Page page = null;

        try
        {
            // The open page manager is tried first, then the given main window's current page when
            // its id matches.
            page = _openPageManager?.FindOpenPage(pageId);

            if (page == null && mainWindow != null)
            {
                if (mainWindow.CurrentPage?.PageId == pageId)
                {
                    page = mainWindow.CurrentPage;
                }
            }

            // A page found elsewhere is cloned, so the closing and disposing in the finally block
            // touch only the copy. A mode mismatch discards the found page and reopens it in the
            // print window's mode.
            if (page != null && page.Mode == _printWindow.Mode)
            {
                page = (Page)page.Clone();
            }
            else
            {
                page = _printWindow.PageOpen(pageId);
            }

            if (page != null)
            {
                // The fractional offset is rounded to whole scroll coordinates.
                page.Scroll = Point.Round(offset);

                if (_printWindow.Mode == ApplicationMode.Use)
                {
                    WaitForStartupScripts();
                }

                var pageStr = pageId.ToString();

                return _printDataGenerator.GeneratePrintData(pageStr, page, _options);
            }

            return null;
        }
        finally
        {
            _printWindow.PageCloseAll();
            page?.Dispose();
        }
    }

    private void WaitForStartupScripts()
    {
        var startMS = Environment.TickCount;
        // The subtraction binds before the mask, and clearing the sign bit keeps elapsed time
        // correct across TickCount wraparound: starting at int.MaxValue - 5 and reading
        // int.MinValue + 4 gives 10. Update is polled continuously until the scripts finish or the
        // limit passes.
        while (_printWindow.ProjectContext.IsRunning && (Environment.TickCount - startMS & int.MaxValue) < UseModeScriptWaitTimeMs)
        {
            _printWindow.ProjectContext.Update();
        }
        // This runs whether the scripts finished or timed out, so nothing is left running when
        // print data is generated.
        _printWindow.ProjectContext.StopAll();
    }

    public void Dispose()
    {
        // Scripts are stopped before the window that hosts them is disposed.
        _printWindow?.ProjectContext?.StopAll();
        _printWindow?.Dispose();
    }
}
