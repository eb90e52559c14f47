/*
 * Lists kinds of file and directory change an event can report.
 */
namespace Boardmaker.Editor.Services.Files;

public enum FileSystemEventType
{
    FileCreated,
    FileChanged,
    FileDeleted,
    DirectoryCreated,
    Unknown
}
