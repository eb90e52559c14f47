/*
 * Contract for a source that raises FileSystemEvent notifications to subscribers.
 */
namespace Boardmaker.Editor.Services.Files;

public interface IFileWatchProvider
{
    event Action<FileSystemEvent> FileSystemEvent;
}
