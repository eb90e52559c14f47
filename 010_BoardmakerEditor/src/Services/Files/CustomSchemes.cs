using System.Web;

namespace Boardmaker.Editor.Services.Files
{
    /// <summary>
    /// Utility methods for working with custom URI schemes
    /// </summary>
    public static class CustomSchemes
    {
        /// <summary>
        /// Custom scheme for downloading image picture from gallery using AtomCore.
        /// </summary>
        public const string AtomImage = "atom-image";
        /// <summary>
        /// Custom scheme for accessing files on the local file system.
        /// </summary>
        public const string LocalFile = "local-file";

        /// <summary>
        /// Retrieves path for url with LocalFile scheme. 
        /// </summary>
        public static string PathForLocalFileScheme(string uri)
        {
            // The whole URI is decoded first, so an encoded '?' inside the path also counts as the
            // query start.
            var decodedUri = HttpUtility.UrlDecode(uri);

            //Add three to skip "://" after "local-file"
            var startIndex = LocalFile.Length + 3;
            var queryIndex = decodedUri.IndexOf('?');
            // The scheme prefix is not checked; a URI shorter than the prefix makes Substring
            // throw.
            return decodedUri.Substring(startIndex, queryIndex > 0 ? queryIndex - startIndex : decodedUri.Length - startIndex);
        }
    }
}
