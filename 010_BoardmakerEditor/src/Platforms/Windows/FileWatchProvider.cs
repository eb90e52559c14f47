/*
 * Windows source of file system events, handed to FileWatchService through IFileWatchProvider.
 */
using System;
using Boardmaker.Editor.Services.Files;

namespace Boardmaker.Editor.Platforms.Windows
{
    internal class FileWatchProvider : IFileWatchProvider
    {
        public event Action<FileSystemEvent>? FileSystemEvent;
    }
}
