namespace DataManager
{
    public enum DataRecordType
    {
        /// <summary>
        /// Values are explicit; keep them stable if records are persisted.
        /// </summary>
        Unknown = 0,
        RootFolder = 1,
        Folder = 2,
        File = 3,
        AltStream = 4,

        // Projects and pages are folders of records.
        Project = Folder,
        Page = Folder
    }
}
