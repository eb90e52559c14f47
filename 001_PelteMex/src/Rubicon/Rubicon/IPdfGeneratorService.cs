/*
 * Builds PDF bytes from rendered print pages, synchronously or as a task, with optional JPEG
 * compression.
 */
using PelteMex.Rubicon.Printing;

namespace PelteMex.Rubicon.Rubicon;

public interface IPdfGeneratorService
{
    byte[] GeneratePdf(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression);

    Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression = false);
}
