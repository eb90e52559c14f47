namespace DataManager
{
    public enum RecordCompressionEnum
    {
        None = 0,       //don't compress
        DotNet = 1,     //use .NET standard algorithms
        ZipLib = 2,     //use ZipLib.dll as default
        /// <summary>
        /// Default is a separate value, not an alias for any other member.
        /// </summary>
        Default = 3
    }
}
