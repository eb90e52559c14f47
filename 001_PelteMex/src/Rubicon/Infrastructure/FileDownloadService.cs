/*
 * Downloads a URL to a file path through an intermediate temp file, so the target is replaced only
 * once the whole body has arrived. The HTTP service writes the stream and reports progress. The
 * temp file is then moved over the target and optionally stamped with a last-modified date. In
 * every outcome the temp file is deleted if it still exists.
 */
using Common.NetStandard.Diagnostics;
using Common.NetStandard.Storage;
using PelteMex.Rubicon.Http;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    public class FileDownloadService
    {
        private readonly HttpService _httpService;
        private readonly IFileOperations _fileOperations;
        private readonly ILogger<FileDownloadService> _logger;

        public FileDownloadService(HttpService httpService, IFileOperations fileOperations, ILogger<FileDownloadService> logger)
        {
            _httpService = httpService;
            _fileOperations = fileOperations;
            _logger = logger;
        }

        public async Task DownloadFileAsync(string url, string downloadFilePath, CancellationToken ct, IProgress<FileDownloaderProgress>? progress = null, DateTime? fileDate = null)
        {
            long start = Stopwatch.GetTimestamp();
            string fileName = Path.GetFileName(downloadFilePath);
            // Example: for a target of "dl/a.zip" the temp file is "dl/a.zip." plus 32 hex digits
            // plus ".download", so each call writes its own temp file.
            string tempDownloadPath = $"{downloadFilePath}.{Guid.NewGuid():N}.download"; // unique per download

            EnsureDirectoryCreated(downloadFilePath);

            // A null percentage is reported at the start, before any bytes have arrived.
            progress?.Report(new FileDownloaderProgress(downloadFilePath, null));
            try
            {
                _logger.LogDebug($"{nameof(DownloadFileAsync)}: Creating temp file '{{FileName}}'", tempDownloadPath);
                // This using block closes the stream before the move, so the move sees the
                // complete file with no handle still open on it.
                using (var fs = new FileStream(tempDownloadPath, FileMode.Create))
                {
                    await _httpService.DownloadAndReportProgress(url, fs, downloadFilePath, progress, ct).ConfigureAwait(false);
                }

                UpdateDownloadedFile(downloadFilePath, tempDownloadPath, fileDate);

                _logger.LogInformation("Completed download in {Duration:N0} ms: '{FileName}' from '{Url}'.", Elapsed.Milliseconds(start), fileName, url);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                _logger.LogInformation("Canceled download ({Duration:N0} ms): '{FileName}'", Elapsed.Milliseconds(start), fileName);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to download ({Duration:N0} ms): '{FileName}' from '{Url}'.", Elapsed.Milliseconds(start), fileName, url);
                throw;
            }
            finally
            {
                // After a successful move the temp path no longer exists, so this only removes
                // leftovers of a failed or canceled download.
                CleanupTempFile(tempDownloadPath);
            }
        }

        private void UpdateDownloadedFile(string downloadFilePath, string tempDownloadPath, DateTime? fileDate)
        {
            // Overwrites any existing file at the target path.
            File.Move(tempDownloadPath, downloadFilePath, true);
            if (fileDate.HasValue)
            {
                _fileOperations.TrySetLastModified(downloadFilePath, fileDate.Value);
            }
        }

        private static void EnsureDirectoryCreated(string downloadFilePath)
        {
            string? directoryName = Path.GetDirectoryName(downloadFilePath);
            if (directoryName is not null && !Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);
        }

        private void CleanupTempFile(string tempDownloadPath)
        {
            try
            {
                if (File.Exists(tempDownloadPath))
                    File.Delete(tempDownloadPath);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not delete temporary download file {TempDownloadPath}", tempDownloadPath);
            }
        }
    }
}
