/*
 * Produces thumbnail bytes for a page, optionally forcing JPEG, or for an atom.
 */
namespace PelteMex.Atom
{
    public interface IThumbnailGenerator
    {
        byte[] GenerateThumbnail(Page page, bool forceJpegCompression);

        byte[] GenerateThumbnail(Atom atom);
    }
}
