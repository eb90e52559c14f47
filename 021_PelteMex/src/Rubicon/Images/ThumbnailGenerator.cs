using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Images;

/// <summary>
/// Renders pages and atoms to encoded images by getting render data at a scale and passing it to
/// the thumbnail service.
/// </summary>
public class ThumbnailGenerator(IThumbnailGeneratorService thumbnailGeneratorService,
    IRenderDataGenerator renderDataGenerator) : IThumbnailGenerator, IAtomImageGenerator
{
    private readonly IThumbnailGeneratorService _thumbnailGeneratorService = thumbnailGeneratorService;
    private readonly IRenderDataGenerator _renderDataGenerator = renderDataGenerator;

    #region IThumbnailGenerator
    /// <summary>
    /// Longest side, in output units, that a thumbnail is fitted into.
    /// </summary>
    private const int ThumbnailSize = 1024;

    /// <summary>
    ///     This will generate a thumbnail of the page
    /// </summary>
    /// <param name="page">The page we wish to thumbnail</param>
    public byte[] GenerateThumbnail(Page page, bool forceJpegCompression)
    {
        return GetThumbnail(page, forceJpegCompression);
    }

    /// <summary>
    ///     This will generate a thumbnail of the atom without jpeg compression
    /// </summary>
    /// <param name="atom">The atom we wish to thumbnail</param>
    public byte[] GenerateThumbnail(PelteMex.Atom.Atom atom)
    {
        return GetThumbnail(atom, false);
    }

    #endregion

    #region IAtomImageGenerator

    private byte[] GetThumbnail(PelteMex.Atom.Atom atom, bool useJpegCompression)
    {
        // Picks the smaller ratio so both sides fit while keeping the aspect; e.g. a 2048×512 atom
        // gives scale 0.5 and a 1024×256 thumbnail. A zero width or height divides by zero.
        var scale = System.Math.Min((float)ThumbnailSize / atom.Size.Width, (float)ThumbnailSize / atom.Size.Height);
        var fitSize = new AtomSizeF(atom.Size.Width * scale, atom.Size.Height * scale);
        var renderData = _renderDataGenerator.GetRenderData(atom, scale);
        return _thumbnailGeneratorService.GenerateThumbnail(renderData, fitSize, useJpegCompression);
    }

    /// <summary>
    /// This will generate an image of the atom rendered at the given scale.
    /// </summary>
    /// <param name="atom">The atom to render.</param>
    /// <param name="scale">The scale factor used when rendering the atom.</param>
    /// <param name="useJpegCompression">
    /// Set to true if the encoded image can be JPEG-compressed.
    /// </param>
    /// <returns>The encoded image, as a byte array.</returns>
    public byte[] GenerateImage(PelteMex.Atom.Atom atom, float scale, bool useJpegCompression)
    {
        var renderData = _renderDataGenerator.GetRenderData(atom, scale);
        // Output size comes from the bounding box, not Size, so the whole drawn extent is kept.
        var outputSize = new AtomSizeF(atom.BoundingBox.Width * scale, atom.BoundingBox.Height * scale);
        return _thumbnailGeneratorService.GenerateThumbnail(renderData, outputSize, useJpegCompression);
    }

    #endregion
}
