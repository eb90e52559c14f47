/*
 * Joins a file name onto one static base folder that every instance shares.
 */
using System.IO;

namespace Boardmaker.AppHostServices
{
    public class ActivityPathProvider
    {
        public static string BasePath { get; set; }

        public string GetPath(string fileName)
        {
            // BasePath must be set first, since Path.Combine throws on a null base.
            return Path.Combine(BasePath, fileName);
        }
    }
}
