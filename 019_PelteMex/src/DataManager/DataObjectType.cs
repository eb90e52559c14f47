namespace DataManager
{
    public enum DataObjectType
    {
        DataRecord = 0,
        DataFolder = 1,
        DataRootFolder = 2,
        DataAltStream = 3,
        SortedDataFolder = 4,

        /// <summary>
        /// Reserves values up to 100 so new kinds can be added without renumbering.
        /// </summary>
        MaxDataObjectType = 100,        //To support expansion

        // The names the container code uses for the same kinds.
        Record = DataRecord,
        Folder = DataFolder,
        RootFolder = DataRootFolder,
        AltStreamRec = DataAltStream,
        SortedFolder = SortedDataFolder
    }
}
