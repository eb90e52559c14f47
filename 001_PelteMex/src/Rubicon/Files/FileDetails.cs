using System;

namespace PelteMex.Rubicon.Files
{
    /// <summary>
    /// What the page learns about one file: whether it exists, when it was last written (UTC) and,
    /// when asked for, its MD5 hash. A missing file carries only Path.
    /// </summary>
    public class FileDetails
    {
        public string Path { get; set; }

        public bool Exists { get; set; }

        public DateTime? LastModified { get; set; }

        public string? Md5 { get; set; }
    }
}
