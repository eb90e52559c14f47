/*
 * Creates each directory in IPathConfig.DirectoriesToCreate. CreateDirectory also builds missing
 * parents and ignores directories that already exist.
 */
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace Boardmaker.AppHostServices.Files;

public class FilePathService : IFilePathService
{
    private IPathConfig _pathConfig;

    public FilePathService(IPathConfig pathConfig)
    {
        _pathConfig = pathConfig;
    }

    public void EnsureFilePathsExists()
    {
        foreach (var directoryLocation in _pathConfig.DirectoriesToCreate)
        {
            Directory.CreateDirectory(directoryLocation);
        }
    }
}
