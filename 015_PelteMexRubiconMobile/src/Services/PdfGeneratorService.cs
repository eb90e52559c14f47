/*
 * Builds PDF bytes by passing page render data and a JPEG-compression flag to a JavaScript
 * "pdfGeneratorService" callback. The callback returns Base64 text, which is decoded here.
 */
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Printing;

namespace PelteMex.Rubicon.Mobile.Services;

public class PdfGeneratorService : IPdfGeneratorService
{
    public Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression)
    {
        return JsCallbackContext
            .RunAsyncCallback("pdfGeneratorService", new { pages, useJpegCompression })
            .ContinueWith(
                t => Convert.FromBase64String(t.GetAwaiter().GetResult()),
                TaskContinuationOptions.ExecuteSynchronously);
    }

    public byte[] GeneratePdf(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression)
    {
        // Blocks on the async task, so failures surface wrapped in AggregateException through
        // Result.
        return GeneratePdfAsync(pages, useJpegCompression).Result;
    }
}
