/*
 * Passes each event that the injected IFileWatchProvider raises on to this class's own
 * FileSystemEvent. The subscription is made in the constructor and lasts until Dispose, so
 * subscribers attach here rather than to the provider.
 */
using System;
using PelteMex.Rubicon.Rubicon;

namespace Boardmaker.Editor.Services.Files
{
    [RubiconObjectProxyable]
    public class FileWatchService
    {
        private readonly IFileWatchProvider _provider;

        public event Action<FileSystemEvent>? FileSystemEvent;
        public FileWatchService(IFileWatchProvider provider)
        {
            _provider = provider;
            _provider.FileSystemEvent += HandleFileEvent;
        }

        private void HandleFileEvent(FileSystemEvent fileEvent)
        {
            this.FileSystemEvent?.Invoke(fileEvent);
        }

        public void Dispose()
        {
            _provider.FileSystemEvent -= HandleFileEvent;
            // Dropping the event's subscribers means none stays referenced after disposal.
            this.FileSystemEvent = null;
        }
    }
}
