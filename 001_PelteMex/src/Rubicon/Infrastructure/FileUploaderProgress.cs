/*
 * Immutable progress report for one upload: the source file path and an optional integer
 * percentage.
 */
using System;

namespace PelteMex.Rubicon.Infrastructure
{
    public class FileUploaderProgress
    {
        public FileUploaderProgress(string filePath, int? progress)
        {
            UploadPath = filePath;
            Progress = progress;
        }

        public string UploadPath { get; }
        public int? Progress { get; }
    }
}
