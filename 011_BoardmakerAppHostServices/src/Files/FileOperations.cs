/*
 * Implements the abstract Delete of FileOperationsBase by calling File.Delete directly on the
 * path.
 */
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Files;

public class FileOperations : FileOperationsBase
{
    public FileOperations(ILogger<FileOperations> logger) : base(logger)
    {
    }

    public override void Delete(string path)
    {
        File.Delete(path);
    }
}
