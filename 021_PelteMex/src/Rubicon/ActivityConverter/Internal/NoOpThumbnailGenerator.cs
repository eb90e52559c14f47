/*
 * Both thumbnail overloads return an empty byte array instead of null, so callers get zero bytes
 * rather than an image.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.ActivityConverter.Internal;

/// <summary>
/// Reports no thumbnails.
/// </summary>
internal sealed class NoOpThumbnailGenerator : IThumbnailGenerator
{
    public byte[] GenerateThumbnail(Page page, bool forceJpegCompression) => [];

    public byte[] GenerateThumbnail(PelteMex.Atom.Atom atom) => [];
}
