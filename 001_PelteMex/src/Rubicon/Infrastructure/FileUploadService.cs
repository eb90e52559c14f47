/*
 * Uploads a file by first copying it into a private snapshot under the activity loader's write
 * lock, then sending that snapshot through the HTTP service and returning the response body.
 * Snapshots live in a folder under the temp data path. They are opened delete-on-close, so
 * disposing the stream removes them. Each carries a GUID-based name, which lets a sweep recognise
 * leftovers older than a day and delete them before each new snapshot is made.
 */
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Http;
using Microsoft.Extensions.Logging;
using RubiconInterface.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Infrastructure
{
    public class FileUploadService
    {
        private readonly HttpService _httpService;
        private readonly IActivityLoader _activityLoader;
        private readonly IPathConfig _pathConfig;
        private readonly ILogger<FileUploadService> _logger;

        public FileUploadService(HttpService httpService, IActivityLoader _activityLoader, IPathConfig pathConfig, ILogger<FileUploadService> logger)
        {
            _httpService = httpService;
            this._activityLoader = _activityLoader;
            _pathConfig = pathConfig;
            _logger = logger;
        }

        /// <summary>
        /// The snapshot stream stays open until the awaited request finishes and is disposed when
        /// this method returns or throws, which deletes the snapshot file. Without a progress sink
        /// no progress adapter is created.
        /// </summary>
        public async Task<TResponse?> UploadFileAsync<TResponse>(PelteMex.Rubicon.Http.HttpMethod method, string url, string uploadFile, string uploadFileName, Dictionary<string, string> options, CancellationToken ct = default, IProgress<FileUploaderProgress>? progress = null)
        {
            // Upload a snapshot taken under the write lock instead of the file itself.
            using var snapshotStream = CreateSnapshotWithWriteLock(uploadFile);
            var uploader = progress != null ? new UploaderProgress(uploadFile, progress) : null;
            var response = await _httpService.RequestWithProgress<TResponse>(method, url, snapshotStream, uploadFileName, options, uploader, ct);
            return response.Data;
        }

        /// <summary>
        /// Copies the file into a snapshot while holding the write lock.
        /// The returned stream deletes its file on dispose/close. Caller must dispose it when the upload is complete.
        /// </summary>
        private FileStream CreateSnapshotWithWriteLock(string filePath)
        {
            string snapshotFolder = Path.Combine(_pathConfig.TempDataPath, SnapshotFolderName);
            Directory.CreateDirectory(snapshotFolder);

            // Sweep stale snapshots left behind if the process died mid-upload (DeleteOnClose never ran).
            // Only fresh ones are spared (could still belong to a live upload).
            DeleteStaleSnapshots(snapshotFolder);

            var snapshotPath = Path.Combine(snapshotFolder, CreateSnapshotFileName());
            // CreateNew throws instead of overwriting if the name already exists; FileShare.None
            // keeps other handles off the snapshot while it is in use.
            var snapshot = new FileStream(
                snapshotPath,
                FileMode.CreateNew,
                FileAccess.ReadWrite,
                FileShare.None,
                SnapshotBufferSize,
                FileOptions.DeleteOnClose);
            try
            {
                // The lock is held only while copying; the upload that follows reads the snapshot,
                // not the original file.
                using (_activityLoader.AcquireWriteLockIfOpen(filePath))
                {
                    // FileShare.ReadWrite lets the source be opened even when another handle
                    // already has it open for reading or writing.
                    using var current = new FileStream(
                        filePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite);
                    current.CopyTo(snapshot, SnapshotBufferSize);
                }
                // Rewinds after the copy so the upload reads from the first byte.
                snapshot.Position = 0;
                return snapshot;
            }
            catch
            {
                DiscardSnapshot(snapshot); // closing the handle runs the delete-on-close deletion
                throw;
            }
        }

        /// <summary>
        /// Closes the discarded snapshot, which deletes its file.
        /// Best-effort: a failure is only logged.
        /// </summary>
        private void DiscardSnapshot(FileStream snapshot)
        {
            try
            {
                snapshot.Dispose();
            } catch(IOException ex) 
            {
                _logger.LogDebug(ex, "Could not write the buffered upload snapshot bytes while discarding the snapshot.");
            }
        }

        private void DeleteStaleSnapshots(string snapshotFolder)
        {
            // Example: a sweep at noon spares snapshots last written after noon of the previous
            // day.
            DateTime olderThan = DateTime.UtcNow - StaleSnapshotAge;
            try
            {
                foreach (var path in Directory.EnumerateFiles(snapshotFolder))
                {
                    var fileName = Path.GetFileName(path);
                    // Files that do not match the snapshot name pattern are left alone, even in
                    // this folder.
                    if (!IsSnapshotFileName(fileName))
                        continue;
                    try
                    {
                        // A delete that fails with an I/O or access error is logged, and the sweep
                        // moves on to the next file.
                        if (File.GetLastWriteTimeUtc(path) < olderThan)
                            File.Delete(path);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        _logger.LogDebug(ex, "Could not delete the stale upload snapshot {SnapshotName}.", fileName);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.LogDebug(ex, "Could not list the upload snapshot folder to delete stale snapshots.");
            }
        }

        // unique name for each upload
        internal static string CreateSnapshotFileName() => $"{Guid.NewGuid():N}{SnapshotExtension}";

        /// <summary>
        /// Example: a name of 32 hex digits plus ".tmp", in any letter case, passes; "notes.tmp"
        /// fails the GUID parse and "x.txt" fails the extension check.
        /// </summary>
        internal static bool IsSnapshotFileName(string fileName) =>
            fileName.EndsWith(SnapshotExtension, StringComparison.OrdinalIgnoreCase)
            && Guid.TryParseExact(fileName[..^SnapshotExtension.Length], "N", out _);

        internal static readonly TimeSpan StaleSnapshotAge = TimeSpan.FromDays(1);

        private const string SnapshotExtension = ".tmp";
        internal const string SnapshotFolderName = "Boardmaker.UploadSnapshots";
        private const int SnapshotBufferSize = 81920;

        /// <summary>
        /// Converts the progress values it receives into integer percentages, tagged with the
        /// source file path.
        /// </summary>
        private class UploaderProgress : IProgress<double>
        {
            private readonly string _filePath;
            private readonly IProgress<FileUploaderProgress>? _progress;

            public UploaderProgress(string filePath, IProgress<FileUploaderProgress> progress)
            {
                _filePath = filePath;
                _progress = progress;
            }

            public void Report(double value)
            {
                // The cast truncates: 0.456 becomes 45, and 1.0 becomes 100.
                _progress?.Report(new FileUploaderProgress(_filePath, (int)(value * 100)));
            }
        }
    }
}
