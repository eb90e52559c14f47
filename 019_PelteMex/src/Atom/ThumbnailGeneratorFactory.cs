
/*
 * Holds one process-wide thumbnail generator. Register replaces it, and Create returns that same
 * instance, or null until Register has been called.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// Registry for a thumbnail generator..
    /// </summary>
    public static class ThumbnailGeneratorFactory
    {
        private static IThumbnailGenerator _thumbnailGenerator;

        public static void Register(IThumbnailGenerator thumbnailGenerator)
        {
            _thumbnailGenerator = thumbnailGenerator;
        }

        public static IThumbnailGenerator Create()
        {
            return _thumbnailGenerator;
        }
    }
}
