/*
 * Renders one already-paginated message window page into render data that the print pipeline can
 * use. PrintPage finds the page by id in the shared print data, asks AtomPageSizeCalculator for
 * the page layout, margins and scale, and draws only that page's line range into the content area.
 * The drawn shapes are wrapped as the text of a single MessageWindowRenderData with no background
 * or misspelling shapes.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.TextContentRenderers;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing;

public class MessageWindowPrintPagePrintDataGenerator : IPagePrintDataGenerator
{
    private readonly MessageWindowPrintData _printData;
    private readonly PagePrintOptions _options;
    private readonly ITextMeasurementService _textMeasurementService;

    public MessageWindowPrintPagePrintDataGenerator(MessageWindowPrintData printData, PagePrintOptions options, ITextMeasurementService textMeasurementService)
    {
        _printData = printData;
        _options = options;
        _textMeasurementService = textMeasurementService;
    }

    public PrintPageRenderData PrintPage(string pageId)
    {
        // An id that is not among the paginated pages yields null instead of throwing.
        var pageData = _printData.Pages.FirstOrDefault(p => p.Id == pageId);
        if (pageData == null)
        {
            return null;
        }

        var textRenderer = new TextContentRenderer(_printData.TextContent);

        var contentSizeF = (AtomSizeF)_printData.PrintSize;
        var pageSizeInfo = new PrintPageSizeInfo();
        float scale;
        // Fills pageSizeInfo and sets scale; the margins used below come from pageSizeInfo and not
        // straight from RequestedMargins.
        AtomPageSizeCalculator.GetPageSize(contentSizeF, _options, pageSizeInfo, _printData.RequestedMargins, out scale);
        
        var atomDrawDC = new AtomDrawDC(_printData.TextContent.Owner, _textMeasurementService);

        // With a print size of 800 by 600 and margins of 50 on each side this is 700 by 500, the
        // same area the text was paginated into.
        var contentSize = new SizeF(
            contentSizeF.Width - pageSizeInfo.Margins.HorizontalTotal,
            contentSizeF.Height - pageSizeInfo.Margins.VerticalTotal);

        // Only the lines from the page's Start to its End are drawn, from the origin of the
        // content rectangle.
        var drawShapes = textRenderer.Draw(atomDrawDC, new RectangleF(PointF.Empty, contentSize),
            pageData.Start, pageData.End, null);

        return new PrintPageRenderData
        {
            Id = pageId,
            Name = pageId,
            PageSize = pageSizeInfo.PageSize,
            ContentSize = pageSizeInfo.ContentSize,
            Translation = pageSizeInfo.Translation,
            OverflowsBounds = false,
            RenderData = new AtomRenderData[]
            {
                new MessageWindowRenderData
                {
                    // The page id doubles as the atom id, and the atom fills the whole content
                    // area at the calculated scale.
                    AtomId = pageId,
                    AtomType = "MessageWindow",
                    Visible = true,
                    Hidden = false,
                    Enabled = true,
                    ZOrder = 0,
                    Rect = new AtomRect(0, 0, (int)contentSize.Width, (int)contentSize.Height),
                    Scale = new AtomPointF(scale, scale),
                    Text = drawShapes,
                    Background = new List<IDrawShape>(),
                    Misspellings = new List<IDrawShape>(),
                }
            }
        };
    }

    /// <summary>
    /// This delegates to the single-argument overload, so the result is the same whatever offset is
    /// given.
    /// </summary>
    public PrintPageRenderData PrintPage(string pageId, PointF offset)
    {
        return PrintPage(pageId);
    }

    /// <summary>
    /// The print data and measurement service come from the caller, so this has nothing of its own
    /// to release.
    /// </summary>
    public void Dispose() { }
}
