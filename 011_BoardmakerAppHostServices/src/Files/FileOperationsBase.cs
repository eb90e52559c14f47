/*
 * Supplies shared IFileOperations helpers for MD5 hashing, setting write times and creating
 * directories, and leaves Delete to subclasses. Each Try method catches every exception, logs it
 * with the low 16 bits of its HResult, and reports failure as null or false instead of throwing.
 */
using System.Security.Cryptography;
using Common.NetStandard.Storage;
using Microsoft.Extensions.Logging;

namespace Boardmaker.AppHostServices.Files;

public abstract class FileOperationsBase : IFileOperations
{
    private readonly ILogger _logger;

    /// <summary>
    /// Keeps only the lower 16 bits of an HResult (the error code) for logs.
    /// </summary>
    private const int StripUpper16Bits = 0xFFFF;

    public abstract void Delete(string path);

    protected FileOperationsBase(ILogger logger)
    {
        _logger = logger;
    }

    public string CalculateMD5(string filePath)
    {
        // FileShare.ReadWrite lets the file be hashed while another handle has it open for
        // writing.
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] hashBytes = MD5.HashData(stream);
        // The result is uppercase hex, 32 characters for the 16-byte digest.
        return Convert.ToHexString(hashBytes);
    }

    public string? TryCalculateMD5(string filePath)
    {
        try
        {
            return CalculateMD5(filePath);
        }
        catch (Exception ex)
        {
            // We catch all exceptions here.
            _logger.LogError(ex, "Failed to calculate MD5 hash ({ErrCode}) for file {Filename}",
                ex.HResult & StripUpper16Bits, filePath);
            return null;
        }
    }

    public bool TrySetLastModified(string filePath, DateTime lastWriteTime)
    {
        try
        {
            // Local and Unspecified times are converted to UTC, and ToUniversalTime treats
            // Unspecified as local.
            DateTime utcWriteTime = lastWriteTime.Kind == DateTimeKind.Utc
                ? lastWriteTime
                : lastWriteTime.ToUniversalTime();
            File.SetLastWriteTimeUtc(filePath, utcWriteTime);
            return true;
        }
        catch (Exception ex)
        {
            // We catch all exceptions here.
            _logger.LogError(ex, "Failed to set last modified time ({ErrCode}) for file {Filename}",
                ex.HResult & StripUpper16Bits, filePath);
            return false;
        }
    }

    public void EnsureDirectoryCreated(string directoryPath)
    {
        // Blank paths and existing directories return without error.
        if (string.IsNullOrWhiteSpace(directoryPath) || Directory.Exists(directoryPath))
            return;

        Directory.CreateDirectory(directoryPath);
    }
}
