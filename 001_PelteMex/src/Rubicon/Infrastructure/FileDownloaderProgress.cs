/*
 * Immutable progress report for one download: the target path, an optional percentage, a
 * completion flag and an optional download id. DownloadFileAsync reports a null percentage before
 * any data arrives.
 */
using System;


namespace PelteMex.Rubicon.Infrastructure
{
    public class FileDownloaderProgress
    {

        public FileDownloaderProgress(string downloadPath, int? progress, bool complete = false, string? downloadId = null)
        {
            DownloadPath = downloadPath;
            Progress = progress;
            Complete = complete;
            DownloadId = downloadId;
        }

        public string DownloadPath { get; }
        public int? Progress { get; }
        public bool Complete { get; }
        public string? DownloadId { get; }
    }
}
