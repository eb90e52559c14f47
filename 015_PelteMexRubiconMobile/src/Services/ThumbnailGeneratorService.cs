using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

/// <summary>
/// The page draws the render data and answers with the encoded image as Base64 text; used while no
/// fonts are on disk for the Skia rasterizer.
/// </summary>
public class ThumbnailGeneratorService : IThumbnailGeneratorService
{
    public byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression)
    {
        // Blocks until the page answers, so it must not run on the context that takes the answer.
        var base64 = JsCallbackContext
            .RunAsyncCallback("thumbnailGeneratorService", new { update, size, useJpegCompression })
            .GetAwaiter().GetResult();
        return Convert.FromBase64String(base64);
    }
}
