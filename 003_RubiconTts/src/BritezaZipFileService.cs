using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Briteza.Prediction;
using Briteza.Tts;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Unpacks the zip archives of the speech engines (voice installs) and of the prediction
    /// engines (language models) into a folder, overwriting files that are already there.
    /// </summary>
    public class BritezaZipFileService : ITtsZipFileService, IBritezaPredictionZipFileService
    {
        /// <summary>
        /// Reports the uncompressed bytes written, at the callback's frequency, then the end of the
        /// operation (cancelled, failed or done); failures are rethrown after the report.
        /// </summary>
        public void ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback)
        {
            try
            {
                Extract(zipFilePath, extractPath, cancellationToken, progressCallback);
                progressCallback?.OnOperationCompleted(false, null);
            }
            catch (OperationCanceledException)
            {
                progressCallback?.OnOperationCompleted(true, null);
                throw;
            }
            catch (Exception ex)
            {
                progressCallback?.OnOperationCompleted(false, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the full paths of the files written.
        /// </summary>
        public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken)
        {
            return Extract(zipFilePath, extractPath, cancellationToken, null);
        }

        private static List<string> Extract(string zipFilePath, string extractPath, CancellationToken cancellationToken, ITtsOperationProgressCallback progressCallback)
        {
            var files = new List<string>();
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(extractPath)) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);

            using var archive = ZipFile.OpenRead(zipFilePath);
            long total = archive.Entries.Sum(e => e.Length), done = 0;
            // A ratio of 0.1 reports about every tenth of the bytes; 0 or less reports every entry.
            long step = Math.Max(1, (long)(total * (progressCallback?.ProgressFrequencyRatio ?? 0))), nextReport = step;

            foreach (var entry in archive.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                // As ZipFile.ExtractToDirectory does, an entry may not leave the destination folder.
                if (!path.StartsWith(root, StringComparison.Ordinal))
                    throw new IOException($"Zip entry '{entry.FullName}' is outside the destination folder.");

                if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                entry.ExtractToFile(path, overwrite: true);
                files.Add(path);

                done += entry.Length;
                if (progressCallback != null && total > 0 && (done >= nextReport || done == total))
                {
                    progressCallback.OnProgressChanged(done, total);
                    nextReport = done + step;
                }
            }

            return files;
        }
    }
}
