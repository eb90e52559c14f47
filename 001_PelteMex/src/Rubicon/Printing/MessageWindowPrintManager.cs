/*
 * Splits a message window's marked-up text into printable pages and serves their ids, sizes and
 * render generators. GetPrintData is the hub: it resolves a null paper size to the window's client
 * area, subtracts margins read from settings, builds a TextContent of that size and walks it into
 * pages. The pages are held in a single cached MessageWindowPrintData that is rebuilt only when
 * IsValid rejects the requested page size. Every public query and the page generators read that
 * shared cache, so they see the same pagination. Each Task returned here is already completed.
 */
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing;

public class MessageWindowPrintManager : IAtomPrintManager
{
    private readonly MessageWindow _messageWindow;
    private readonly ITextMeasurementService _textMeasurementService;
    private MessageWindowPrintData _cachedPrintData;

    public MessageWindowPrintManager(MessageWindow messageWindow, ITextMeasurementService textMeasurementService)
    {
        _messageWindow = messageWindow;
        _textMeasurementService = textMeasurementService;
    }

    public Task<IEnumerable<PrintPageInfo>> GetPrintablePages(PrintSize pageSize)
    {
        return Task.FromResult(GetPrintData(pageSize).Pages.Select(p => new PrintPageInfo { Id = p.Id }).AsEnumerable());
    }

    /// <summary>
    /// Each page runs from a start line to the last line that still fits on it, and the next page
    /// begins at the line after that end; the walk stops when GetFirstLine or NextLine returns
    /// null.
    /// </summary>
    private static IEnumerable<MessageWindowPage> TextLineIterator(TextContent textContent)
    {
        var current = textContent.GetFirstLine();

        while (current != null)
        {
            var end = textContent.GetLastVisibleLine(current, false);
            yield return new MessageWindowPage(current, end);
            current = textContent.NextLine(end);
        }
    }

    public Task<IEnumerable<AtomSizeInfo>> GetPageAtomSizes(IEnumerable<string> pageIds)
    {
        // Every id gets the window's own size, whichever page it names and whatever paper is
        // chosen.
        return Task.FromResult(pageIds.Select(id => new AtomSizeInfo {Id = id, Size = (PrintSize)_messageWindow.Size}).AsEnumerable());
    }

    public async Task<IEnumerable<AtomSizeInfo>> GetAllPageSizesLive()
    {
        // Passing null makes GetPaperSize fall back to the window's client rectangle, so the live
        // sizes follow on-screen pagination.
        var pages = await GetPrintablePages(null);
        return await GetPageAtomSizes(pages.Select(p => p.Id));
    }

    public Task<IEnumerable<AtomSizeInfo>> GetPageSizesLive(IEnumerable<string> pageIds)
    {
        return GetPageAtomSizes(pageIds);
    }

    public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Design)
    {
        return new MessageWindowPrintPagePrintDataGenerator(
            GetPrintData(options.PaperSize),
            options,
            _textMeasurementService);
    }

    public Task<IEnumerable<PrintPageRenderData>> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Design)
    {
        var printData = GetPrintData(options.PaperSize);
        var printer = new MessageWindowPrintPagePrintDataGenerator(printData, options, _textMeasurementService);
        // This reads _cachedPrintData rather than printData, which works only because GetPrintData
        // on the line above has just set the cache.
        return Task.FromResult(_cachedPrintData.Pages.Select(p => printer.PrintPage(p.Id)).AsEnumerable());
    }

    public Task<IEnumerable<PrintPageSizeInfo>> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
    {
        PrintSize paperSize = GetPaperSize(options.PaperSize);
        // Margins are checked against the paper size, while each page size comes from the atom
        // size passed in.
        var margin = MessageWindowPrintMargins((AtomSizeF)paperSize);
        return Task.FromResult(pages.Select(p =>
            AtomPageSizeCalculator.GetPageSize((AtomSizeF)p.Size, options, margin)
        ).AsEnumerable());
    }

    private MessageWindowPrintData GetPrintData(PrintSize pageSize)
    {
        pageSize = GetPaperSize(pageSize);

        // A null cache or one built for another page size fails the `!= true` test and is rebuilt;
        // otherwise the existing pagination is reused.
        if (_cachedPrintData?.IsValid(pageSize) != true)
        {
            var margin = MessageWindowPrintMargins((AtomSizeF)pageSize);
            var textContent = CreateTextContent(pageSize, margin);
            var pages = TextLineIterator(textContent).ToList();
            _cachedPrintData = new MessageWindowPrintData(pageSize, textContent, pages, margin);
        }

        return _cachedPrintData;
    }

    private static PageMargins MessageWindowPrintMargins(AtomSizeF paperSize)
    {
        // The four margins are reread from settings on every call, defaulting to
        // PageMargins.Default (50) each, and then passed through ValidateMargin against the paper
        // size.
        return AtomPageSizeCalculator.ValidateMargin(paperSize,
            new PageMargins(
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginTop", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginLeft", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginBottom", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginRight", PageMargins.Default)
                ));
    }

    private TextContent CreateTextContent(PrintSize pageSize, PageMargins margin)
    {
        var text = _messageWindow.GetText(null, null, GetTextType.DocumentMarkup, true, true, true);
        // The text area is the page minus the margins, cast to int, so fractions are dropped: an
        // 800 by 600 page with 50 on every side gives a 700 by 500 area.
        return new TextContent(_messageWindow, text, (int)(pageSize.Width - margin.HorizontalTotal), (int)(pageSize.Height - margin.VerticalTotal),
            _messageWindow.GetTextFormattingStyle(),
            MessageWindow.DefaultParaFormat(_messageWindow.HorzJust), _messageWindow.VertJust, false, false, false);
    }

    private PrintSize GetPaperSize(PrintSize paperSize)
    {
        // A null size means use the window's client rectangle; a given size is returned unchanged.
        return paperSize ?? new PrintSize
        {
            Width = _messageWindow.ClientRect.Width,
            Height = _messageWindow.ClientRect.Height
        };
    }

    public bool HasFixedContentSizes() => false;

    /// <summary>
    /// Every method here completes synchronously, so there is no pending work for this to stop.
    /// </summary>
    public void CancelPrintTasks()
    {
    }
}
